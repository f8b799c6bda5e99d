/*
 * Periodically and on demand, records beer write-offs with EGAIS by calling the plugin's
 * AddEgaisMarkEventForBeer operation and then saving each item's send state. The constructor
 * starts a background loop that, on each pass, picks keg documents not yet sent and either sends
 * them or marks them cancelled according to their Chestny Znak check state and the config flag.
 * The public methods run the same keg pass or a packed-beer sales pass synchronously for given
 * ids. One semaphore lets only one pass run at a time. Dispose cancels the loop and waits for it
 * to finish.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;
    using Brarovo.Front.Api.Exceptions;

    /// <summary>
    /// Менеджер по созданию и отправке в Егаис списаний разливного пива.
    /// </summary>
    public class CreationBeerEgaisWriteOffActsManager : ICreationBeerEgaisWriteOffActsManager, IDisposable
    {
        /// <summary>
        /// Background loop started by the constructor; Dispose waits on it, so it must have ended
        /// before the semaphore is disposed.
        /// </summary>
        private readonly Task beerEgaisWriteOffActTask;

        /// <summary>
        /// Each dependency is resolved from the container on first access, not when the object is
        /// built, so the container only needs its registrations by the time a pass first uses them.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

        private readonly Lazy<IConfigService> configService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());

        private readonly Lazy<IKegTapAndAmountDbOperations> kegFillingDataContext = new Lazy<IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());

        private readonly Lazy<IPackedBeerMarkSaleDbOperations> packedBeerMarkSaleDbOperations = new Lazy<IPackedBeerMarkSaleDbOperations>(() => ContainerService.Instance.Resolve<IPackedBeerMarkSaleDbOperations>());

        /// <summary>
        /// Single-slot lock shared by the keg and packed-beer passes, so background and manual
        /// calls never send or update states at the same time.
        /// </summary>
        private readonly SemaphoreSlim semaphoreProcessEgaisBeer = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Cancelled only by Dispose; both the loop condition and the delays watch it.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();

        /// <inheritdoc />
        public CreationBeerEgaisWriteOffActsManager()
        {
            // The loop starts as soon as the object is built, so the first keg pass runs at once,
            // before the first delay.
            this.beerEgaisWriteOffActTask = Task.Run(this.CreationBeerEgaisWriteOffActMethod, this.cts.Token);
        }

        /// <summary>
        /// Задача по созданию и отправке в Егаис списаний разливного пива.
        /// </summary>
        private async Task CreationBeerEgaisWriteOffActMethod()
        {
            // Cancellation while a pass is running does not stop that pass; it is seen here once
            // the delay ends or throws.
            while (!this.cts.IsCancellationRequested)
            {
                try
                {
                    this.log.Value.Info("Start beer checking for write off in egais.");


                    await this.CheckBeerDocumentStatesAndCreateBeerEgaisWriteOffActs();


                    // The interval is read from config on every iteration, so a changed timeout
                    // takes effect after the current wait.
                    await Task.Delay(TimeSpan.FromMinutes(this.configService.Value.GetConfig().TimeoutMinutesSendKegBeerEgaisWriteOffActsSync), this.cts.Token);
                }
                catch (TaskCanceledException ex)
                {
                    // Raised by the delay when Dispose cancels; the loop then checks the token
                    // again and exits.
                    this.log.Value.Info($"{nameof(this.beerEgaisWriteOffActTask)} cancelled. {ex}");
                }
                catch (Exception ex)
                {
                    // A failed pass is logged and followed by the normal delay, so errors do not
                    // make the loop retry without pausing.
                    this.log.Value.Error($"Exception occurred in SenderTask", ex);

                    try
                    {
                        // A cancellation during this wait is swallowed so the loop can end through
                        // its own condition.
                        await Task.Delay(TimeSpan.FromMinutes(this.configService.Value.GetConfig().TimeoutMinutesSendKegBeerEgaisWriteOffActsSync), this.cts.Token);
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }
            }
        }

        /// <inheritdoc />
        public void CheckForEgaisSelectedDraughtBeerDocuments(
            params Guid[] ids)
        {
            try
            {
                // Blocks the caller until the pass finishes, including any wait for a running
                // background pass to release the semaphore.
                this.CheckBeerDocumentStatesAndCreateBeerEgaisWriteOffActs(ids).Wait();
            }
            catch (AggregateException aex)
            {
                // Callers get the first inner exception rather than the AggregateException
                // wrapper; the wrapper is rethrown only if it has no inner exceptions.
                throw aex.Flatten().InnerExceptions.FirstOrDefault() ?? aex;
            }
        }

        /// <summary>
        /// With null or empty ids, every document still in NotSend is considered.
        /// </summary>
        private async Task CheckBeerDocumentStatesAndCreateBeerEgaisWriteOffActs(
            IReadOnlyCollection<Guid> documentsIdsForCheck = null)
        {
            // The lock is released in the finally block, so an exception while sending or updating
            // cannot leave later passes blocked.
            await this.semaphoreProcessEgaisBeer.WaitAsync().ConfigureAwait(false);

            try
            {
                this.log.Value.Info("Start check chestny znak documents for write off in egais.");

                // All documents are loaded and filtered in memory; only NotSend ones are
                // candidates, so documents already sent, failed or cancelled are never resent
                // here.
                var documents = this.kegFillingDataContext.Value.GetAllDocuments().Where(x => x.EgaisSendState == EgaisSendState.NotSend).ToList();

                if (documentsIdsForCheck != null && documentsIdsForCheck.Any())
                {
                    documents = documents.Where(d => documentsIdsForCheck.Contains(d.Id)).ToList();
                }

                // When sending is switched off, every candidate is marked Cancelled whatever its
                // Chestny Znak state, so none of them will be sent later even if the flag is
                // turned on.
                if (!this.configService.Value.GetConfig().IsSendKegBeerEgaisWriteOffActs)
                {
                    this.ProcessChestnyZnakCheckNotOkDocuments(documents);

                    return;
                }

                // PreScopeCodeCheckTimeOut documents count toward this selection but fall into
                // neither group below, so they stay NotSend and are picked up again on the next
                // pass.
                var processedDocuments = documents.Where(x =>
                    x.ChestnyZnakState == ChestnyZnakDocumentInfoState.CheckOk ||
                    x.ChestnyZnakState == ChestnyZnakDocumentInfoState.CheckError ||
                    x.ChestnyZnakState == ChestnyZnakDocumentInfoState.PreScopeCodeCheckTimeOut)
                    .ToList();

                if (!processedDocuments.Any())
                {
                    this.log.Value.Info("No chestny znak documents for write off in egais.");

                    return;
                }

                // Documents whose Chestny Znak check failed are cancelled rather than sent.
                this.ProcessChestnyZnakCheckNotOkDocuments(
                    processedDocuments
                        .Where(d => d.ChestnyZnakState == ChestnyZnakDocumentInfoState.CheckError)
                        .ToList());


                this.ProcessChestnyZnakCheckOkDocuments(
                    processedDocuments
                        .Where(d => d.ChestnyZnakState == ChestnyZnakDocumentInfoState.CheckOk)
                        .ToList());
            }
            finally
            {
                this.semaphoreProcessEgaisBeer.Release();
            }
        }

        /// <summary>
        /// Does nothing for an empty list, so callers may pass an empty list without a database
        /// update taking place.
        /// </summary>
        private void ProcessChestnyZnakCheckNotOkDocuments(List<IChestnyZnakDocumentInfoEntityItem> documents)
        {
            if (!documents.Any())
            {
                return;
            }

            this.kegFillingDataContext.Value.UpdateKegDocumentEgaisSendState(
                documents.Select(d => d.Id).ToList(),
                EgaisSendState.Cancelled);

            documents.ForEach(
                d => this.log.Value.Info(
                    $"BeerEgaisWriteOffAct created cancelled for chestny znak document with id = {d.Id}, productId = {d.ProductId}, volume = {d.Volume}."));
        }

        private void ProcessChestnyZnakCheckOkDocuments(List<IChestnyZnakDocumentInfoEntityItem> documents)
        {
            if (!documents.Any())
            {
                return;
            }

            try
            {
                this.log.Value.Info("Before AddEgaisMarkEventForBeer.");

                // The whole batch goes out in one call as (ProductId, Volume) pairs, with the
                // configured FsrarId, the current local time and the current user.
                PluginContext.Operations.AddEgaisMarkEventForBeer(
                    documents.Select(d => (d.ProductId, d.Volume)).ToList(),
                    this.configService.Value.GetConfig().FsrarId,
                    DateTime.Now,
                    PluginContext.Operations.GetUser(PluginContext.Operations.GetCredentials()), null);

                // States are saved only after the call returns, so a throwing call leaves the
                // outcome to the catch blocks below.
                this.kegFillingDataContext.Value.UpdateKegDocumentEgaisSendState(
                    documents.Select(d => d.Id).ToList(),
                    EgaisSendState.SendSuccess);

                documents.ForEach(
                    d => this.log.Value.Info(
                        $"BeerEgaisWriteOffAct created successful for chestny znak document with id = {d.Id}, productId = {d.ProductId}, volume = {d.Volume}."));
            }
            catch (EgaisDataBeerException ex)
            {
                // The exception lists the (product, volume) pairs that failed; each listed entry
                // is matched to one document, and documents with no listed entry are treated as
                // sent.
                var successProductsToSend = new List<IChestnyZnakDocumentInfoEntityItem>();

                var errorProductsToSend = new List<IChestnyZnakDocumentInfoEntityItem>();

                var productsData = ex.ProductsData.ToList();

                // Newest connections are matched first, so duplicates take error entries in that
                // order. Example: documents A (P, 1.5, connected later) and B (P, 1.5, earlier)
                // with one error entry (P, 1.5): A takes it and gets SendError, the entry is
                // removed, and B finds no match and gets SendSuccess.
                foreach (var documentToEgais in documents.OrderByDescending(d => d.ConnectDateTime))
                {
                    var egaisResponseProduct = productsData.FirstOrDefault(
                        i => i.Item1 == documentToEgais.ProductId && i.Item2 == documentToEgais.Volume);

                    // FirstOrDefault yields a default tuple when nothing matches, with a default
                    // Item1 and a null Item2; any other value counts as a real match.
                    if (egaisResponseProduct.Item1 != default || egaisResponseProduct.Item2.HasValue)
                    {
                        errorProductsToSend.Add(documentToEgais);

                        // Removing the matched entry lets one error entry mark only one document.
                        productsData.Remove(egaisResponseProduct);
                    }
                    else
                    {
                        successProductsToSend.Add(documentToEgais);
                    }
                }

                this.kegFillingDataContext.Value.UpdateKegDocumentEgaisSendState(
                    successProductsToSend.Select(d => d.Id).ToList(),
                    EgaisSendState.SendSuccess);

                successProductsToSend.ForEach(d => this.log.Value.Info($"BeerEgaisWriteOffAct created successful for chestny znak document with id = {d.Id}, productId = {d.ProductId}, volume = {d.Volume}."));

                this.kegFillingDataContext.Value.UpdateKegDocumentEgaisSendState(
                    errorProductsToSend.Select(d => d.Id).ToList(),
                    EgaisSendState.SendError);

                this.log.Value.Error($"BeerEgaisWriteOffAct created unsuccessful.", ex);

                errorProductsToSend.ForEach(d => this.log.Value.Error($"Chestny znak document with id = {d.Id}, productId = {d.ProductId}, volume = {d.Volume}."));
            }
            catch (Exception ex)
            {
                // Any other failure marks the whole batch SendError; such documents leave NotSend
                // and so are not picked up again by the keg pass.
                this.kegFillingDataContext.Value.UpdateKegDocumentEgaisSendState(
                    documents.Select(d => d.Id).ToList(),
                    EgaisSendState.SendError);

                this.log.Value.Error($"BeerEgaisWriteOffAct created unsuccessful.", ex);

                documents.ForEach(
                    d => this.log.Value.Error(
                        $"Chestny znak document with id = {d.Id}, productId = {d.ProductId}, volume = {d.Volume}.", ex));
            }
        }

        /// <inheritdoc />
        public void CreatePackedBeerEgaisWriteOffActs(
            params Guid[] salesIdsForCheck)
        {
            try
            {
                // Runs the packed-beer pass synchronously, unwrapping the AggregateException in
                // the same way as the keg check.
                this.CreatePackedBeerEgaisWriteOffActsAsync(salesIdsForCheck).Wait();
            }
            catch (AggregateException aex)
            {
                throw aex.Flatten().InnerExceptions.FirstOrDefault() ?? aex;
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Cancel is followed by Wait, so the loop must have stopped before the semaphore is
            // disposed.
            this.cts?.Cancel();
            this.beerEgaisWriteOffActTask.Wait();
            this.beerEgaisWriteOffActTask.Dispose();
            this.semaphoreProcessEgaisBeer.Dispose();
        }

        /// <summary>
        /// Обработка документов и отправка в егаис.
        /// </summary>
        private async Task CreatePackedBeerEgaisWriteOffActsAsync(
            IReadOnlyCollection<Guid> salesIdsForCheck)
        {
            await this.semaphoreProcessEgaisBeer.WaitAsync().ConfigureAwait(false);

            try
            {
                this.log.Value.Info("Start check packed beer for write off in egais.");

                // Unlike the keg pass, this pass has no config flag check and no Chestny Znak
                // filter; every sale returned here is a candidate.
                var sales = this.packedBeerMarkSaleDbOperations.Value.GetPackedBeerMarkSalesSendToEgais();

                var packedBeerProducts = this.kegFillingDataContext.Value.GetPackedBeerAlcoholMenuItemProductInfos();

                // With null or empty ids, every sale returned by the query is sent.
                if (salesIdsForCheck != null && salesIdsForCheck.Any())
                {
                    sales = sales.Where(d => salesIdsForCheck.Contains(d.Id)).ToList();
                }

                if (!sales.Any())
                {
                    this.log.Value.Info("No packed beer sales for write off in egais.");

                    return;
                }

                try
                {
                    this.log.Value.Info("Before AddEgaisMarkEventForBeer.");

                    // Each sale is sent as the raw product mapped from its menu item when a
                    // mapping exists, otherwise as its own ProductId, always with a null volume.
                    PluginContext.Operations.AddEgaisMarkEventForBeer(
                        sales.Select(d => (packedBeerProducts.FirstOrDefault(p => p.MenuItemId == d.ProductId)?.RawProductId ?? d.ProductId, (decimal?) null)).ToList(),
                        this.configService.Value.GetConfig().FsrarId,
                        DateTime.Now,
                        PluginContext.Operations.GetUser(PluginContext.Operations.GetCredentials()), null);

                    this.packedBeerMarkSaleDbOperations.Value.UpdateBeerMarkSaleEgaisSendState(
                        sales.Select(d => d.Id).ToList(),
                        EgaisSendState.SendSuccess);

                    sales.ForEach(d => this.log.Value.Info($"BeerEgaisWriteOffAct created successful for sale with id = {d.Id}, productId = {d.ProductId}."));
                }
                catch (EgaisDataBeerException ex)
                {
                    var successProductsToSend = new List<IPackedBeerMarkSaleEntityItem>();

                    var errorProductsToSend = new List<IPackedBeerMarkSaleEntityItem>();

                    var productsData = ex.ProductsData.ToList();

                    foreach (var saleToSend in sales.OrderByDescending(d => d.SaleDateTime))
                    {
                        // The same mapping as in the send is applied again so that sales can be
                        // matched to the error entries by sent product id.
                        var sentProductId = packedBeerProducts.FirstOrDefault(p => p.MenuItemId == saleToSend.ProductId)?.RawProductId ?? saleToSend.ProductId;

                        // Only the product id is compared here, since packed sales are sent
                        // without a volume.
                        var egaisResponseProduct = productsData.FirstOrDefault(
                            i => i.Item1 == sentProductId);

                        // As in the keg pass, a default tuple means no error entry matched, and
                        // removing a matched entry makes it count for only one sale, the newest
                        // sale first.
                        if (egaisResponseProduct.Item1 != default || egaisResponseProduct.Item2.HasValue)
                        {
                            errorProductsToSend.Add(saleToSend);

                            productsData.Remove(egaisResponseProduct);
                        }
                        else
                        {
                            successProductsToSend.Add(saleToSend);
                        }
                    }

                    this.packedBeerMarkSaleDbOperations.Value.UpdateBeerMarkSaleEgaisSendState(
                        successProductsToSend.Select(d => d.Id).ToList(),
                        EgaisSendState.SendSuccess);

                    successProductsToSend.ForEach(d => this.log.Value.Info($"BeerEgaisWriteOffAct created successful for sale with id = {d.Id}, productId = {d.ProductId}."));

                    this.packedBeerMarkSaleDbOperations.Value.UpdateBeerMarkSaleEgaisSendState(
                        errorProductsToSend.Select(d => d.Id).ToList(),
                        EgaisSendState.SendError);

                    this.log.Value.Error($"BeerEgaisWriteOffAct created unsuccessful.", ex);

                    errorProductsToSend.ForEach(d => this.log.Value.Error($"Sale with id = {d.Id}, productId = {d.ProductId}."));
                }
                catch (Exception ex)
                {
                    // Any other failure marks every selected sale SendError.
                    this.packedBeerMarkSaleDbOperations.Value.UpdateBeerMarkSaleEgaisSendState(
                        sales.Select(d => d.Id).ToList(),
                        EgaisSendState.SendError);

                    this.log.Value.Error($"BeerEgaisWriteOffAct created unsuccessful.", ex);

                    sales.ForEach(d => this.log.Value.Error($"Sale with id = {d.Id}, productId = {d.ProductId}."
                        , ex));
                }
            }
            finally
            {
                // Released on every path, including the early return when there are no sales.
                this.semaphoreProcessEgaisBeer.Release();
            }
        }
    }
}
