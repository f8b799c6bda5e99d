/*
 * Runs a background loop that, every configured number of minutes, sends locally stored
 * keg-connection and withdrawal documents to the Chestny znak service through DocumentService, and
 * polls the state of documents already sent, writing each outcome back through the keg and
 * common-mark data contexts. The constructor starts SenderTask, which repeatedly calls
 * ProcessDocuments. ProcessDocuments, OSU document creation and document deletion take the same
 * one-slot semaphore, so only one of them works on the documents at a time. A problem with one
 * document is stored on that document, while a problem affecting a whole document type goes into
 * commonErrorsDict, which is read through GetCommonError. A signing failure sets a shared stop
 * flag that cuts short the loop currently running, and Dispose cancels the background loop and
 * waits for it before releasing the semaphore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak
{
    /// <summary>
    /// Public members are synchronous wrappers that block on private async methods and rethrow the
    /// first inner exception, so callers see the original exception type instead of an
    /// AggregateException.
    /// </summary>
    public class ChestnyZnakExchangeManager : IDisposable, IChestnyZnakExchangeManager
    {
        /// <summary>
        /// A count of one means only one holder at a time. ProcessDocuments,
        /// CreateOsuDocumentsAsync and DeleteSelectedDocumentAsync each keep it for their whole
        /// run, and DeleteSelectedDocumentAsync reads CurrentCount so it can refuse instead of
        /// queueing.
        /// </summary>
        private readonly SemaphoreSlim semaphoreProcessDocuments = new SemaphoreSlim(1, 1);
        private readonly IServiceFactory serviceFactory;
        /// <summary>
        /// Proxy for the inner task that SenderTask returns, produced by Unwrap. Dispose waits on
        /// it, so it completes only after the loop has finished.
        /// </summary>
        private readonly Task sendingDocumentTask;
        private readonly CancellationTokenSource cts;
        /// <summary>
        /// Set to true only by the three creation methods when signing fails. The first document
        /// loop that sees the flag clears it and returns, so only the rest of that one loop is
        /// skipped and later loops in the same pass run normally.
        /// </summary>
        private bool stopDocumentProcessing;
        /// <summary>
        /// Holds one entry per document type. A value of null means no attempt has been made yet,
        /// an empty string means the last attempt had no type-wide error, and any other value is
        /// the message to show for that type.
        /// </summary>
        private Dictionary<DocumentType, string> commonErrorsDict;

        /// <summary>
        /// These services are resolved from the container on first use rather than in the
        /// constructor, so resolution happens on whichever thread first touches them.
        /// </summary>
        private Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        private Lazy<IBarcodeHelper> barcodeHelper = new Lazy<IBarcodeHelper>(() => ContainerService.Instance.Resolve<IBarcodeHelper>());
        private Lazy<IKegTapAndAmountDbOperations> kegFillingDataContext = new Lazy<IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());
        private Lazy<ICommonMarkDbOperations> commonMarkDataContext = new Lazy<ICommonMarkDbOperations>(() => ContainerService.Instance.Resolve<ICommonMarkDbOperations>());
        private Lazy<IConfigService> configService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());

        public ChestnyZnakExchangeManager()
        {
            // The three keys are fixed here. GetCommonError returns null for a type until its
            // first attempt, and throws KeyNotFoundException for any type not listed.
            commonErrorsDict = new Dictionary<ChestnyZnak.Model.Enums.DocumentType, string>()
            {
                { ChestnyZnak.Model.Enums.DocumentType.ConnectTap, null },
                { ChestnyZnak.Model.Enums.DocumentType.OsuDocument, null },
                { ChestnyZnak.Model.Enums.DocumentType.Withdrawal, null }
            };
            cts = new CancellationTokenSource();
            var token = cts.Token;
            serviceFactory = new ServiceFactory();
            // StartNew given an async delegate yields a Task<Task>. Unwrap returns a task that
            // completes only when SenderTask itself finishes, not just when it reaches its first
            // await.
            sendingDocumentTask = Task.Factory.StartNew(SenderTask, token).Unwrap();
        }

        /// <summary>
        /// Every call reads the property on the same serviceFactory instance created in the
        /// constructor.
        /// </summary>
        private IDocumentService DocumentService => serviceFactory.DocumentService;

        /// <summary>
        /// Background loop started by the constructor. It runs a processing pass, waits the
        /// configured period, and repeats until cts is cancelled.
        /// </summary>
        private async Task SenderTask()
        {
            // The config is read once, so a change to the exchange period takes effect only when a
            // new manager is created. ProcessDocuments reads the config again on each pass.
            var config = configService.Value.GetConfig();
            
            Task startSendingDocumentsTask = null;
            while (!cts.IsCancellationRequested)
                try
                {
                    // Only a pass that is still running is awaited, so the loop never starts a
                    // second pass on top of an unfinished one. A pass that finished during the
                    // delay is simply replaced.
                    if (startSendingDocumentsTask != null && !startSendingDocumentsTask.IsCompleted)
                        await startSendingDocumentsTask;

                    // The pass is started but not awaited, so the delay timer runs alongside it.
                    // For example, with a 5-minute period a pass that takes 7 minutes is awaited
                    // at the next iteration, and the next pass starts as soon as it ends.
                    startSendingDocumentsTask = ProcessDocuments();
                    // Cancelling cts while this delay is waiting throws TaskCanceledException. The
                    // catch below logs it, and the while condition then ends the loop.
                    await Task.Delay(TimeSpan.FromMinutes(config.PeriodMinutesChestnyZnakDataExchange), cts.Token);
                }
                catch (TaskCanceledException ex)
                {
                    // Cancellation arrives here as an exception and is logged at Info level
                    // because it is the normal shutdown path.
                    log.Value.Info($"{nameof(sendingDocumentTask)} cancelled. {ex}");
                }
                catch (Exception ex)
                {
                    // Any other exception is logged and the loop continues, so a single failed
                    // iteration does not stop periodic processing.
                    log.Value.Error($"Exception occurred in {nameof(SenderTask)}", ex);
                }
            // WhenAny completes when the pass ends without rethrowing its exception, so shutdown
            // waits for the last pass but cannot fault because of it.
            if (startSendingDocumentsTask != null)
                await Task.WhenAny(startSendingDocumentsTask);
        }

        /// <summary>
        /// Runs one pass: keg-connection documents first, then withdrawals, then status checks for
        /// OSU documents that have been sent. A null or empty id collection means all eligible
        /// documents; otherwise only documents whose Id is in the collection are handled.
        /// </summary>
        private async Task ProcessDocuments(IReadOnlyCollection<Guid> documentsIdsForProcessing = null)
        {
            // The wait is not cancellable, so a pass queued behind a delete or OSU creation waits
            // for it to finish even during shutdown.
            await semaphoreProcessDocuments.WaitAsync();

            try
            {
                var config = configService.Value.GetConfig();
                // If IsUseBeerSettingsInCommonMark is true, common-mark documents reuse the beer
                // INN and certificate. For example, with beer INN A and common-mark INN B the
                // result is A when the flag is on and B when it is off.
                var innCommonMark = config.IsUseBeerSettingsInCommonMark ? config.Inn : config.InnCommonMark;
                var certificateCommonMark = config.IsUseBeerSettingsInCommonMark
                    ? config.Certificate
                    : config.CertificateCommonMark;
                // Beer documents run first. The withdrawal step reads the keg documents only after
                // this step, because beer withdrawals linked to a tap depend on the state of their
                // keg document.
                await CreateAndCheckBeerDocuments(documentsIdsForProcessing, config.Inn, config.Kpp, config.FiasId, config.Certificate, config.IsUseKegExpirationToChestnyZnak);
                await CreateAndCheckWithdrawalDocuments(documentsIdsForProcessing, innCommonMark, certificateCommonMark, config.Inn, config.Certificate);

                // This pass only checks OSU documents that are already in the Send state. New OSU
                // documents are created only through the public CreateOsuDocuments method.
                var osuDocuments = commonMarkDataContext.Value.GetAllOsuDocuments()
                    .Where(x => x.State == ChestnyZnakDocumentInfoState.Send).ToList();
                
                // If ids are given, OSU documents whose ids are not in the list are skipped, and
                // the check is not called at all when nothing is left.
                var allDocumentsForDispatch = documentsIdsForProcessing == null || !documentsIdsForProcessing.Any()
                    ? osuDocuments.ToList()
                    : osuDocuments.Where(d => documentsIdsForProcessing.Contains(d.Id)).ToList();
                if (allDocumentsForDispatch.Any())
                    await CheckOsuDocumentsStateAsync(allDocumentsForDispatch);
            }
            finally
            {
                // Released in finally, so an exception from any step still frees the slot for the
                // next pass or for a public call.
                semaphoreProcessDocuments.Release();
            }
        }

        /// <summary>
        /// Creates Default keg-connection documents remotely and checks the state of those in Send.
        /// Documents in any other state are filtered out and left alone.
        /// </summary>
        private async Task CreateAndCheckBeerDocuments(IReadOnlyCollection<Guid> documentsIdsForProcessing, string inn, string kpp, string fiasId
            , CertificateConfigModel certificate, bool isUseKegExpirationToChestnyZnak)
        {
            // Only the Default and Send states pass this filter. States such as Error, CheckFail
            // or ConfirmedByChestnyZnak drop out, so those documents are never retried here.
            var allDocuments = kegFillingDataContext.Value.GetAllDocuments().Where(x =>
                x.ChestnyZnakState == ChestnyZnakDocumentInfoState.Default ||
                x.ChestnyZnakState == ChestnyZnakDocumentInfoState.Send);
            // If ids are given, only matching documents are kept. For example, with ids {X} and
            // eligible documents X and Y, only X is processed.
            var documentsForDispatch = documentsIdsForProcessing == null || !documentsIdsForProcessing.Any()
                ? allDocuments.ToList()
                : allDocuments.Where(d => documentsIdsForProcessing.Contains(d.Id)).ToList();
            foreach (var document in documentsForDispatch)
            {
                // Checked before each document, so a cancellation or signing failure stops the
                // loop between documents rather than in the middle of one. The flag is cleared
                // here so the next loop can run.
                if (cts.IsCancellationRequested || stopDocumentProcessing)
                {
                    stopDocumentProcessing = false;
                    return;
                }

                // Only the two filtered states have a case, so the switch handles every document
                // that reaches it.
                switch (document.ChestnyZnakState)
                {
                    case ChestnyZnakDocumentInfoState.Default:
                        await CreateKegFillingEquipmentDocument(document
                            , inn, kpp, fiasId, certificate, isUseKegExpirationToChestnyZnak);
                        break;
                    case ChestnyZnakDocumentInfoState.Send:
                        await CheckKegFillingDocumentState(document);
                        break;
                }
            }
        }

        /// <summary>
        /// Beer withdrawals use the beer INN and certificate; other product groups use the
        /// common-mark pair. A beer withdrawal tied to a tap document is created only after that
        /// keg document reaches a final state.
        /// </summary>
        private async Task CreateAndCheckWithdrawalDocuments(IReadOnlyCollection<Guid> documentsIdsForProcessing, string innCommonMark
            , CertificateConfigModel certificateCommonMark, string innBeer, CertificateConfigModel certificateBeer)
        {
            // The config is read for the beer Kpp and FiasId, which are not passed in as
            // parameters.
            var config = configService.Value.GetConfig();
            
            var allDocuments = commonMarkDataContext.Value.GetAllWithdrawalDocuments().Where(x =>
                x.State == ChestnyZnakDocumentInfoState.Default ||
                x.State == ChestnyZnakDocumentInfoState.Send);
            var documentsForDispatch = documentsIdsForProcessing == null || !documentsIdsForProcessing.Any()
                ? allDocuments.ToList()
                : allDocuments.Where(d => documentsIdsForProcessing.Contains(d.Id)).ToList();
            // Built from all keg documents, whatever their state, so the linked document can be
            // found even after it has left the Default and Send states. A duplicate Id would make
            // ToDictionary throw, ending this step.
            var kegFillingDocuments = kegFillingDataContext.Value.GetAllDocuments().ToDictionary(d => d.Id);
            foreach (var document in documentsForDispatch)
            {
                if (cts.IsCancellationRequested || stopDocumentProcessing)
                {
                    stopDocumentProcessing = false;
                    return;
                }

                switch (document.State)
                {
                    case ChestnyZnakDocumentInfoState.Default:
                        {
                            // Non-beer withdrawals skip all the tap logic and are sent without Kpp
                            // or FiasId.
                            if (document.ProductGroup == ProductGroup.beer)
                            {
                                // A linked tap document means the keg withdrawal must wait until
                                // that connection document has a final state.
                                if (document.ConnectToTapDocumentId.HasValue)
                                {
                                    if (kegFillingDocuments.ContainsKey(document.ConnectToTapDocumentId.Value))
                                    {
                                        await CreateWithdrawalKegFillingEquipmentDocument(document, innBeer, certificateBeer ,kegFillingDocuments[document.ConnectToTapDocumentId.Value]);
                                    }
                                    else
                                    {
                                        // A missing keg document cannot be resolved by retrying,
                                        // so the withdrawal is moved out of the Default state and
                                        // is not picked up again.
                                        log.Value.Error(
                                            $"Keg beer document [{document.ConnectToTapDocumentId}] not exist! Withdrawal keg document cannot be create, document [{document.Id}] will be cancelled.");
                                        SetCancelStateAndUpdateRequestDateTimeToWithdrawalDocument(document);
                                    }
                                }
                                else
                                {
                                    // A beer withdrawal with no linked tap document still needs
                                    // the beer Kpp or FiasId from config.
                                    await CreateWithdrawalDocument(document, innBeer, config.Kpp, config.FiasId,
                                        certificateBeer);
                                }
                            }
                            else
                            {
                                await CreateWithdrawalDocument(document, innCommonMark, null, null
                                    , certificateCommonMark);
                            }

                            break;
                        }
                    case ChestnyZnakDocumentInfoState.Send:
                        {
                            // Each withdrawal is checked with the same INN and certificate that
                            // were used to create it.
                            if (document.ProductGroup == ProductGroup.beer)
                            {
                                await CheckWithdrawalDocumentState(document, innBeer, certificateBeer);
                            }
                            else
                            {
                                await CheckWithdrawalDocumentState(document, innCommonMark, certificateCommonMark);
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Builds a keg-connection model for one keg and sends it. On success the document moves to
        /// Send together with its remote id; per-document failures move it to Error; type-wide
        /// failures leave it in Default so the next pass tries again.
        /// </summary>
        private async Task CreateKegFillingEquipmentDocument(IChestnyZnakDocumentInfoEntityItem document, string inn
            , string kpp, string fiasId, CertificateConfigModel certificate, bool isUseKegExpirationToChestnyZnak)
        {
            log.Value.Info($"Start creation in Chestny znak {nameof(KegFillingEquipment)} with ID [{document.Id}], Product ID [{document.ProductId}].");
            // Returning here skips the try block, so the request time is not updated and the
            // document stays in Default. The same configuration problem is therefore logged again
            // on every pass.
            if (!CanCreateDocument(document.Id, inn, kpp, fiasId))
            {
                return;
            }

            try
            {
                // The identification code is taken from the full mark string. An empty result is
                // turned into a DocumentException, so the document is marked Error instead of
                // being sent without a code.
                var code = barcodeHelper.Value.GetIdentificationCodeFromMarkCode(document.CommodityMark);
                if (string.IsNullOrEmpty(code))
                {
                    throw new DocumentException($"{nameof(CreateKegFillingEquipmentDocument)} code is empty");
                }

                var model = new KegFillingEquipment
                {
                    ParticipantInn = inn,
                    KegCodes = new List<KegCode>
                    {
                        new KegCode
                        {
                            // ExpirationDate is sent only when the config flag is on; otherwise it
                            // is null even if the document has an expiration time. Both dates drop
                            // their time of day.
                            Cis = code,
                            ConnectDate = document.ConnectDateTime.Date,
                            ExpirationDate = isUseKegExpirationToChestnyZnak 
                                ? document.ExpirationDateTime?.Date 
                                : null,
                        }
                    }
                };

                KegFillingEquipment mod;
                // Kpp takes precedence over FiasId. Because CanCreateDocument has already required
                // exactly one of them, normally only one branch applies.
                if (!string.IsNullOrEmpty(kpp))
                {
                    model.ParticipantKpp = kpp;
                    mod = model;
                }
                else if (!string.IsNullOrEmpty(fiasId))
                {
                    model.FiasId = fiasId;
                    mod = model;
                }
                else
                {
                    throw new ConfigException("fiasId or kpp can not be empty");
                }

                // The keg-connection document is always sent under the beer product group,
                // whatever the keg contains.
                var result = await DocumentService.CreateDocument(mod, inn, certificate, ProductGroup.beer.GetChestnyZnakString(), DocumentType.ConnectTap).ConfigureAwait(false);
                // The state and the remote id are saved together. CheckKegFillingDocumentState
                // later refuses a document in Send whose remote id is null.
                kegFillingDataContext.Value.UpdateStateDocumentAndChestnyZnakDocumentId(document.Id, ChestnyZnakDocumentInfoState.Send, result.Id);
                log.Value.Info($"Successful creation in Chestny znak document with ID [{document.Id}].");
                // Success clears the type-wide error so the UI stops showing a message from an
                // earlier pass.
                commonErrorsDict[DocumentType.ConnectTap] = string.Empty;
            }
            catch (BarcodeException ex)
            {
                // Barcode and document errors belong to this one document. The type-wide error is
                // cleared, and the document moves to Error, where the filter above no longer
                // selects it.
                commonErrorsDict[DocumentType.ConnectTap] = string.Empty;
                kegFillingDataContext.Value.UpdateStateAndErrorDescriptionDocument(document.Id, ChestnyZnakDocumentInfoState.Error, ex.Message);
                log.Value.Warn($"Unsuccessful creation in Chestny znak document with ID [{document.Id}]: {ex.Message}");
            }
            catch (DocumentException ex)
            {
                commonErrorsDict[DocumentType.ConnectTap] = string.Empty;
                kegFillingDataContext.Value.UpdateStateAndErrorDescriptionDocument(document.Id, ChestnyZnakDocumentInfoState.Error, ex.Message);
                log.Value.Warn($"Unsuccessful creation in Chestny znak document with ID [{document.Id}]: {ex.Message}");
                if (ex.DocumentBody != null)
                {
                    log.Value.Warn($"Document body: {ex.DocumentBody}");
                }
            }
            catch (SignerException ex)
            {
                // A signing failure is likely to repeat for every document, so the flag stops the
                // remaining documents in this loop. The document stays in Default for the next
                // pass.
                stopDocumentProcessing = true;
                commonErrorsDict[DocumentType.ConnectTap] = UIResources.SignerError;
                log.Value.Error($"Failed signing operation creation a document with ID [{document.Id}].", ex);
            }
            catch (ConfigException ex)
            {
                // Configuration, caller, authorization and unexpected errors only set the
                // type-wide message. The document state is not changed, so it is retried on the
                // next pass.
                commonErrorsDict[DocumentType.ConnectTap] = UIResources.ConfigError;
                log.Value.Error($"Error in configuration when operating on a document with ID [{document.Id}].", ex);
            }
            catch (CallerException ex)
            {
                commonErrorsDict[DocumentType.ConnectTap] = UIResources.CallerError;
                log.Value.Error($"Error in ChestnyZnak caller when operating on a document with ID [{document.Id}].", ex);
            }
            catch (UnauthorizedException ex)
            {
                commonErrorsDict[DocumentType.ConnectTap] = UIResources.UnauthorizedAccess;
                log.Value.Error($"Unauthorized access when operating on document with ID [{document.Id}]", ex);
            }
            catch (Exception ex)
            {
                commonErrorsDict[DocumentType.ConnectTap] = ex.Message;
                log.Value.Error($"Error while creating Chestny znak document with ID [{document.Id}].", ex);
            }
            finally
            {
                // Runs after every outcome once the try block has been entered, including success,
                // handled failures and the signing stop.
                kegFillingDataContext.Value.UpdateRequestDateTime(document.Id);
            }
        }

        /// <summary>
        /// Blocks until CreateOsuDocumentsAsync finishes. Its catch blocks rethrow everything, so
        /// failures reach the caller here after the type-wide message has been set.
        /// </summary>
        public void CreateOsuDocuments()
        {
            try
            {
                CreateOsuDocumentsAsync().Wait();
            }
            catch (AggregateException ae)
            {
                // Flatten removes nested AggregateExceptions. If no inner exception exists, the
                // aggregate itself is thrown.
                throw ae.Flatten().InnerExceptions.FirstOrDefault() ?? ae;
            }
        }

        /// <summary>
        /// Collects sales that have no OSU document or whose document is still in Default or was
        /// cancelled. It groups them into new documents, saves the links, and then sends one
        /// document per group. The semaphore is taken before try, so the finally releases it only
        /// after it was acquired.
        /// </summary>
        private async Task CreateOsuDocumentsAsync()
        {
            await semaphoreProcessDocuments.WaitAsync().ConfigureAwait(false);
            var createdDocumentIds = new List<Guid>();
            try
            {
                var config = configService.Value.GetConfig();
                
                var inn = config.IsUseBeerSettingsInCommonMark ? config.Inn : config.InnCommonMark;
                var certificate = config.IsUseBeerSettingsInCommonMark
                    ? config.Certificate
                    : config.CertificateCommonMark;

                // Default and CancelReceivedByChestnyZnak documents are the ones whose sales must
                // be sent again in new documents.
                var failedOsuDocuments = commonMarkDataContext.Value.GetAllOsuDocuments()
                    .Where(x => x.State == ChestnyZnakDocumentInfoState.Default
                                || (x.State == ChestnyZnakDocumentInfoState.CancelReceivedByChestnyZnak))
                    .ToList();
                // A sale qualifies if it has no document at all, or if its document is one of
                // those selected above.
                var failedSales = commonMarkDataContext.Value.GetCommonMarkSales()
                    .Where(c => c.DocumentId == null || failedOsuDocuments.Any(d => d.Id == c.DocumentId))
                    .ToList();

                log.Value.Info($"Start creation in Chestny znak osu documents. Sales count: {failedSales.Count}");
                // One timestamp is shared by every document created in this call and is also used
                // as each model's RequestDate.
                var creationDateTime = DateTime.Now;
                // Sales sharing cheque number, sale date, cafe session and product group go into
                // one document. For example, two sales on cheque 15 and one on cheque 16, all on
                // the same day, session and group, produce two documents.
                var grouppedSales = failedSales
                    .GroupBy(c => (chequeNumber: c.ChequeNumber, date: c.SaleDateTime.Date, cafeSessionNumber: c.CafeSessionNumber, productGroup: c.ProductGroup))
                    .ToList();
                foreach (var group in grouppedSales)
                {
                    // A new local document is created for every group, including groups whose
                    // sales already belonged to an earlier failed document.
                    var documentId = commonMarkDataContext.Value.CreateNewOsuDocument(creationDateTime, group.Key.productGroup);
                    createdDocumentIds.Add(documentId);
                    foreach (var commonMarkSale in group)
                    {
                        commonMarkSale.DocumentId = documentId;
                    }
                }
                // Every sale in failedSales belongs to exactly one group, so DocumentId.Value is
                // set for each one by the loop above. The tuple names are passed positionally, so
                // its first item is the sale Id.
                commonMarkDataContext.Value.UpdateCommonMarkSalesDocumentId(failedSales.Select(c => (documentId: c.Id, newDocumentId: c.DocumentId.Value)).ToList());
                foreach (var documentId in createdDocumentIds)
                {
                    // Marking every new document Default before sending means that if an exception
                    // stops the send loop, documents not yet sent still match the Default filter
                    // on the next call.
                    commonMarkDataContext.Value.UpdateStateOsuDocument(documentId, ChestnyZnakDocumentInfoState.Default);
                }
                foreach (var group in grouppedSales)
                {
                    var documentId = group.First().DocumentId.Value;
                    var productGroup = group.First().ProductGroup;
                    // Each line carries a Gtin and a quantity. The (int) cast drops any fraction
                    // toward zero, so an Amount of 2.9 is sent as 2.
                    var model = new OsuDocument
                    {
                        Inn = inn,
                        PrimaryDocumentNumber = group.Key.chequeNumber,
                        PrimaryDocumentDate = group.Key.date,
                        RequestDate = creationDateTime,
                        PrimaryDocuments = group.Select(c => new ChequeProductData
                        {
                            Gtin = c.Gtin,
                            Quantity = (int)c.Amount
                        })
                            .ToList(),
                    };
                    try
                    {
                        // Product group and document id are taken from the first sale; every sale
                        // in a group shares the group's product group and its assigned DocumentId.
                        var result = await DocumentService
                            .CreateDocument(model, inn, certificate, productGroup, DocumentType.OsuDocument)
                            .ConfigureAwait(false);
                        commonMarkDataContext.Value.UpdateOsuDocumentStateAndChestnyZnakDocumentId(documentId, ChestnyZnakDocumentInfoState.Send, result.Id);
                        log.Value.Info($"Successful creation in Chestny znak document with ID [{documentId}].");
                    }
                    catch (DocumentException ex)
                    {
                        // A DocumentException marks only this document as Error and the loop moves
                        // on to the next group.
                        commonErrorsDict[DocumentType.OsuDocument] = string.Empty;
                        commonMarkDataContext.Value.UpdateOsuDocumentStateAndErrorDescriptionDocument(documentId, ChestnyZnakDocumentInfoState.Error, ex.Message);
                        log.Value.Warn($"Unsuccessful creation in Chestny znak document with ID [{documentId}]: {ex.Message}");
                        if (ex.DocumentBody != null)
                        {
                            log.Value.Warn($"Document body: {ex.DocumentBody}");
                        }
                    }
                }
                // Reached only if every group was either sent or handled as a DocumentException,
                // so the type-wide error is cleared.
                commonErrorsDict[DocumentType.OsuDocument] = string.Empty;
            }
            catch (SignerException)
            {
                // Any other exception leaves the send loop early. Groups not yet sent stay in
                // Default, the type-wide message is set, and the exception is rethrown to the
                // caller.
                stopDocumentProcessing = true;
                commonErrorsDict[DocumentType.OsuDocument] = UIResources.SignerError;
                throw;
            }
            catch (ConfigException)
            {
                commonErrorsDict[DocumentType.OsuDocument] = UIResources.ConfigError;
                throw;
            }
            catch (CallerException)
            {
                commonErrorsDict[DocumentType.OsuDocument] = UIResources.CallerError;
                throw;
            }
            catch (UnauthorizedException)
            {
                commonErrorsDict[DocumentType.OsuDocument] = UIResources.UnauthorizedAccess;
                throw;
            }
            catch (Exception ex)
            {
                commonErrorsDict[DocumentType.OsuDocument] = ex.Message;
                throw;
            }
            finally 
            {
                // Every document created in this call gets its request time updated, whether it
                // was sent, failed or never reached.
                foreach (var createdDocumentId in createdDocumentIds)
                {
                    commonMarkDataContext.Value.UpdateOsuDocumentRequestDateTime(createdDocumentId);
                }
                semaphoreProcessDocuments.Release();
            }
        }

        /// <summary>
        /// Deserializes the stored marks, builds a withdrawal model, and sends it. On success the
        /// document moves to Send; on a DocumentException it moves to Error; any other failure only
        /// sets the type-wide message and leaves it in Default.
        /// </summary>
        private async Task CreateWithdrawalDocument(IChestnyZnakWithdrawalDocumentEntityItem document, string inn
            , string kpp, string fiasId, CertificateConfigModel certificate)
        {
            try
            {
                log.Value.Info("Start creation in Chestny znak document withdrawal.");
                var now = DateTime.Now;
                // CommodityMarks holds a serialized list of mark strings.
                var deliveryInfoMarks = document.CommodityMarks.DeserializeFromString<List<string>>();

                // If the first entry starts with '[', the list was serialized twice, so that entry
                // is parsed again. For example, a single entry "[\"a\",\"b\"]" becomes the list a,
                // b. An empty list or an empty first string makes this line throw, and the final
                // catch records the message.
                while (deliveryInfoMarks.First()[0] == '[')
                {
                    log.Value.Warn("Error while DeserializeFromString from document.CommodityMarks = [" +
                                   document.CommodityMarks + "]. Try deserialaize again marks.first = [" +
                                   deliveryInfoMarks.FirstOrDefault() + "].");
                    deliveryInfoMarks = (deliveryInfoMarks.First()).DeserializeFromString<List<string>>();
                }

                string primaryDocType = null, movementDocId = null, primaryDocInfo = null;
                DateTime? movementDocDate = null;
                // For any reason other than Default, the primary-document fields are filled with
                // the local document id, the type OTHER, the current time and a fixed name. For
                // Default they stay null.
                if (document.WithdrawalReason != WithdrawalReason.Default)
                {
                    movementDocId = document.Id.ToString();
                    primaryDocType = "OTHER";
                    movementDocDate = DateTime.Now;
                    primaryDocInfo = "Вывод из оборота";
                }
                // Kpp and FiasId are passed through as given: the config values for beer and null
                // for other product groups.
                var model = new WithdrawalDocument
                {
                    Inn = inn,
                    RequestDate = now,
                    Action = document.WithdrawalReason.GetChestnyZnakString(),
                    PrimaryDocumentType = primaryDocType,
                    PrimaryDocumentNumber = movementDocId,
                    PrimaryDocumentDate = movementDocDate,
                    PrimaryDocumentName = primaryDocInfo,
                    Products = deliveryInfoMarks.Select(m => new KegProductData
                    {
                        CommodityMark = barcodeHelper.Value.GetIdentificationCodeFromMarkCode(m)
                    }).ToList(),
                    Kpp = kpp,
                    FiasId = fiasId
                };

                try
                {
                    // The product group string comes from the document, so beer and common-mark
                    // withdrawals go to their own groups.
                    var result = await DocumentService.CreateDocument(model, inn,
                        certificate, document.ProductGroup.GetChestnyZnakString(), DocumentType.Withdrawal).ConfigureAwait(false);
                    commonMarkDataContext.Value.UpdateWithdrawalDocumentStateAndChestnyZnakDocumentId(document.Id, ChestnyZnakDocumentInfoState.Send, result.Id);
                    log.Value.Info($"Successful creation in Chestny znak document with ID [{document.Id}].");
                }
                catch (DocumentException ex)
                {
                    // A document error is specific to this withdrawal, so it is marked Error and
                    // the type-wide message is cleared.
                    commonErrorsDict[DocumentType.Withdrawal] = string.Empty;
                    commonMarkDataContext.Value.UpdateWithdrawalDocumentStateAndErrorDescriptionDocument(document.Id, ChestnyZnakDocumentInfoState.Error, ex.Message);
                    log.Value.Warn($"Unsuccessful creation in Chestny znak document with ID [{document.Id}]: {ex.Message}");
                    if (ex.DocumentBody != null)
                    {
                        log.Value.Warn($"Document body: {ex.DocumentBody}");
                    }
                }
                commonErrorsDict[DocumentType.Withdrawal] = string.Empty;
            }
            catch (SignerException ex)
            {
                // A signing failure stops the rest of the withdrawal loop. When this method is
                // called from CreateWithdrawalKegFillingEquipmentDocument the exception is already
                // handled here, so that method's catch does not see it.
                stopDocumentProcessing = true;
                commonErrorsDict[DocumentType.Withdrawal] = UIResources.SignerError;
                log.Value.Error("Failed signing operation creation a document.", ex);
            }
            catch (ConfigException ex)
            {
                commonErrorsDict[DocumentType.Withdrawal] = UIResources.ConfigError;
                log.Value.Error("Error in configuration when operating on a document.", ex);
            }
            catch (CallerException ex)
            {
                commonErrorsDict[DocumentType.Withdrawal] = UIResources.CallerError;
                log.Value.Error("Error in ChestnyZnak caller when operating on a document.", ex);
            }
            catch (UnauthorizedException ex)
            {
                commonErrorsDict[DocumentType.Withdrawal] = UIResources.UnauthorizedAccess;
                log.Value.Error("Unauthorized access when operating on document.", ex);
            }
            catch (Exception ex)
            {
                commonErrorsDict[DocumentType.Withdrawal] = ex.Message;
                log.Value.Error("Error while creating Chestny znak document.", ex);
            }
            finally
            {
                // Runs for every outcome, including the early failures in deserialization or
                // barcode parsing.
                commonMarkDataContext.Value.UpdateWithdrawalDocumentRequestDateTime(document.Id);
            }
        }

        /// <summary>
        /// Chooses what to do with a tap-linked beer withdrawal based on its keg document. A
        /// confirmed keg document allows creation; a keg document in Error or CheckFail cancels the
        /// withdrawal; any other state leaves the withdrawal in Default, with no request-time
        /// update, until a later pass.
        /// </summary>
        private async Task CreateWithdrawalKegFillingEquipmentDocument(IChestnyZnakWithdrawalDocumentEntityItem document
            , string inn, CertificateConfigModel certificate, IChestnyZnakDocumentInfoEntityItem kegFillingDocumentEquipment)
        {
            try
            {
                var config = configService.Value.GetConfig();
                
                // Kpp and FiasId come from the beer config, the same as for unlinked beer
                // withdrawals.
                if (kegFillingDocumentEquipment.ChestnyZnakState == ChestnyZnakDocumentInfoState.ConfirmedByChestnyZnak)
                {
                    await CreateWithdrawalDocument(document, inn, config.Kpp, config.FiasId, certificate);
                }
                else if (kegFillingDocumentEquipment.ChestnyZnakState == ChestnyZnakDocumentInfoState.Error ||
                         kegFillingDocumentEquipment.ChestnyZnakState == ChestnyZnakDocumentInfoState.CheckFail)
                {
                    // The keg connection failed, so there is nothing to withdraw against and the
                    // withdrawal is closed.
                    SetCancelStateAndUpdateRequestDateTimeToWithdrawalDocument(document);
                }
            }
            catch (Exception ex)
            {
                commonErrorsDict[DocumentType.Withdrawal] = ex.Message;
                log.Value.Error("Error while creating Chestny znak document.", ex);
            }
        }

        /// <summary>
        /// Moves a withdrawal to ConfirmationIncorrectByChestnyZnak and stamps its request time.
        /// That state is outside the Default and Send filter, so the document is not processed
        /// again.
        /// </summary>
        private void SetCancelStateAndUpdateRequestDateTimeToWithdrawalDocument(
            IChestnyZnakWithdrawalDocumentEntityItem document)
        {
            commonMarkDataContext.Value.UpdateStateWithdrawalDocument(
                document.Id, ChestnyZnakDocumentInfoState.ConfirmationIncorrectByChestnyZnak);
            commonMarkDataContext.Value.UpdateWithdrawalDocumentRequestDateTime(document.Id);
        }

        /// <summary>
        /// Fetches the remote document and moves the local document to ConfirmedByChestnyZnak only
        /// when the status is CheckedOk. Any other status leaves it in Send so the next pass checks
        /// it again.
        /// </summary>
        private async Task CheckKegFillingDocumentState(IChestnyZnakDocumentInfoEntityItem document)
        {
            log.Value.Info($"Start checking in Chestny znak document with ID [{document.Id}].");
            try
            {
                // A Send document without a remote id falls into the general catch. Its message
                // becomes the type-wide error, and the document stays in Send.
                if (document.ChestnyZnakDocumentId == null)
                {
                    throw new ArgumentNullException(nameof(document.ChestnyZnakDocumentId) + " is null");
                }

                var config = configService.Value.GetConfig();
                
                // Keg documents are always checked with the beer INN and certificate, matching how
                // they were created.
                var studyResults = await DocumentService.GetDocumentContent(document.ChestnyZnakDocumentId.Value, config.Inn
                    , config.Certificate, ProductGroup.beer.GetChestnyZnakString());
                if (studyResults.Status == DocumentStatus.CheckedOk)
                {
                    kegFillingDataContext.Value.UpdateStateDocument(document.Id, ChestnyZnakDocumentInfoState.ConfirmedByChestnyZnak);
                }
                log.Value.Info($"Successful checking in Chestny znak document with ID [{document.Id}].");
                commonErrorsDict[DocumentType.ConnectTap] = string.Empty;
            }
            catch (DocumentException ex)
            {
                commonErrorsDict[DocumentType.ConnectTap] = string.Empty;
                // A DocumentException means the remote check failed for this document. CheckFail
                // is outside the Default and Send filter, so checking stops for it, and a linked
                // withdrawal is then cancelled.
                kegFillingDataContext.Value.UpdateStateAndErrorDescriptionDocument(document.Id, ChestnyZnakDocumentInfoState.CheckFail, ex.Message);
                log.Value.Warn($"Unsuccessful checking Chestny znak document with ID [{document.Id}]: {ex.Message}");
                if (ex.DocumentBody != null)
                {
                    log.Value.Warn($"Document body: {ex.DocumentBody}");
                }
            }
            catch (SignerException ex)
            {
                commonErrorsDict[DocumentType.ConnectTap] = UIResources.SignerError;
                log.Value.Error($"Failed signing operation checking document state with ID [{document.Id}].", ex);
            }
            catch (UnauthorizedException ex)
            {
                commonErrorsDict[DocumentType.ConnectTap] = UIResources.UnauthorizedAccess;
                log.Value.Error($"Unauthorized access when operating on document with ID [{document.Id}]", ex);
            }
            catch (CallerException ex)
            {
                commonErrorsDict[DocumentType.ConnectTap] = UIResources.CallerError;
                log.Value.Error($"Error in ChestnyZnak caller when operating on a document with ID [{document.Id}].", ex);
            }
            catch (Exception ex)
            {
                commonErrorsDict[DocumentType.ConnectTap] = ex.Message;
                log.Value.Error($"Error while checking Chestny znak document with ID [{document.Id}].", ex);
            }
            finally
            {
                // Each check attempt updates the request time, whatever the outcome.
                kegFillingDataContext.Value.UpdateRequestDateTime(document.Id);
            }
        }

        /// <summary>
        /// Blocks until the checks finish. With null it checks every OSU document in Send. This
        /// path does not take semaphoreProcessDocuments.
        /// </summary>
        public void CheckOsuDocumentsState(IReadOnlyCollection<IChestnyZnakOsuDocumentEntityItem> documents = null)
        {
            try
            {
                CheckOsuDocumentsStateAsync(documents).Wait();
            }
            catch (AggregateException ae)
            {
                throw ae.Flatten().InnerExceptions.FirstOrDefault() ?? ae;
            }
        }

        /// <summary>
        /// Checks the given OSU documents one at a time. A null list is replaced by all documents
        /// in Send; an empty list does nothing.
        /// </summary>
        private async Task CheckOsuDocumentsStateAsync(IReadOnlyCollection<IChestnyZnakOsuDocumentEntityItem> documents = null)
        {
            if (documents == null)
            {
                documents = commonMarkDataContext.Value.GetAllOsuDocuments()
                    .Where(x => x.State == ChestnyZnakDocumentInfoState.Send).ToList();
            }
            foreach (var document in documents)
            {
                // Same stop rule as the other document loops: a cancellation or a signing failure
                // ends this loop, and the flag is cleared.
                if (cts.IsCancellationRequested || stopDocumentProcessing)
                {
                    stopDocumentProcessing = false;
                    return;
                }

                await CheckOsuDocumentState(document).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Checks one OSU document with the common-mark or beer credentials, chosen by the same
        /// flag used at creation. CheckedOk confirms it, a DocumentException moves it to CheckFail,
        /// and other failures only set the type-wide message.
        /// </summary>
        private async Task CheckOsuDocumentState(IChestnyZnakOsuDocumentEntityItem document)
        {
            log.Value.Info($"Start checking in Chestny znak document with ID [{document.Id}].");
            try
            {
                var config = configService.Value.GetConfig();
                
                // The config is read on every check, so a credential change applies from the next
                // document on.
                var inn = config.IsUseBeerSettingsInCommonMark ? config.Inn : config.InnCommonMark;
                var certificate = config.IsUseBeerSettingsInCommonMark
                    ? config.Certificate
                    : config.CertificateCommonMark;
                // A missing remote id falls into the general catch, and the document stays in
                // Send.
                if (document.DocumentId == null)
                {
                    throw new ArgumentNullException(nameof(document.DocumentId) + " is null");
                }
                var studyResults = await DocumentService.GetDocumentContent(document.DocumentId.Value, inn,
                        certificate, document.ProductGroup).ConfigureAwait(false);
                // Statuses other than CheckedOk leave the document in Send for the next pass.
                if (studyResults.Status == DocumentStatus.CheckedOk)
                {
                    commonMarkDataContext.Value.UpdateStateOsuDocument(document.Id, ChestnyZnakDocumentInfoState.ConfirmedByChestnyZnak);
                }
                log.Value.Info($"Successful checking in Chestny znak document with ID [{document.Id}].");
                commonErrorsDict[DocumentType.OsuDocument] = string.Empty;
            }
            catch (DocumentException ex)
            {
                commonErrorsDict[DocumentType.OsuDocument] = string.Empty;
                // CheckFail removes the document from the Send filter, so it is not checked again.
                commonMarkDataContext.Value.UpdateOsuDocumentStateAndErrorDescriptionDocument(document.Id, ChestnyZnakDocumentInfoState.CheckFail, ex.Message);
                log.Value.Warn($"Unsuccessful checking Chestny znak document with ID [{document.Id}]: {ex.Message}");
                if (ex.DocumentBody != null)
                {
                    log.Value.Warn($"Document body: {ex.DocumentBody}");
                }
            }
            catch (SignerException ex)
            {
                commonErrorsDict[DocumentType.OsuDocument] = UIResources.SignerError;
                log.Value.Error($"Failed signing operation checking document state with ID [{document.Id}].", ex);
            }
            catch (UnauthorizedException ex)
            {
                commonErrorsDict[DocumentType.OsuDocument] = UIResources.UnauthorizedAccess;
                log.Value.Error($"Unauthorized access when operating on document with ID [{document.Id}]", ex);
            }
            catch (CallerException ex)
            {
                commonErrorsDict[DocumentType.OsuDocument] = UIResources.CallerError;
                log.Value.Error($"Error in ChestnyZnak caller when operating on a document with ID [{document.Id}].", ex);
            }
            catch (Exception ex)
            {
                commonErrorsDict[DocumentType.OsuDocument] = ex.Message;
                log.Value.Error($"Error while checking Chestny znak document with ID [{document.Id}].", ex);
            }
            finally
            {
                commonMarkDataContext.Value.UpdateOsuDocumentRequestDateTime(document.Id);
            }
        }

        /// <summary>
        /// Checks a sent withdrawal with the credentials chosen by the caller from its product
        /// group. CheckedOk confirms it, a DocumentException moves it to CheckFail, and other
        /// failures only set the type-wide message.
        /// </summary>
        private async Task CheckWithdrawalDocumentState(IChestnyZnakWithdrawalDocumentEntityItem document, string inn
            , CertificateConfigModel certificate)
        {
            log.Value.Info($"Start checking in Chestny znak document with ID [{document.Id}].");
            try
            {
                // A Send withdrawal without a remote id ends up in the general catch, and its
                // state is unchanged.
                if (document.DocumentId == null)
                {
                    throw new ArgumentNullException(nameof(document.DocumentId) + " is null");
                }
                
                var studyResults = await DocumentService.GetDocumentContent(document.DocumentId.Value, inn,
                        certificate, document.ProductGroup.GetChestnyZnakString());
                // Only CheckedOk changes the state; any other status leaves the withdrawal in Send
                // for the next pass.
                if (studyResults.Status == DocumentStatus.CheckedOk)
                {
                    commonMarkDataContext.Value.UpdateStateWithdrawalDocument(
                        document.Id, ChestnyZnakDocumentInfoState.ConfirmedByChestnyZnak);
                }
                log.Value.Info($"Successful checking in Chestny znak document with ID [{document.Id}].");
                commonErrorsDict[DocumentType.Withdrawal] = string.Empty;
            }
            catch (DocumentException ex)
            {
                commonErrorsDict[DocumentType.Withdrawal] = string.Empty;
                commonMarkDataContext.Value.UpdateWithdrawalDocumentStateAndErrorDescriptionDocument(document.Id,
                    ChestnyZnakDocumentInfoState.CheckFail, ex.Message);
                log.Value.Warn($"Unsuccessful checking Chestny znak document with ID [{document.Id}]: {ex.Message}");
                if (ex.DocumentBody != null)
                {
                    log.Value.Warn($"Document body: {ex.DocumentBody}");
                }
            }
            catch (SignerException ex)
            {
                commonErrorsDict[DocumentType.Withdrawal] = UIResources.SignerError;
                log.Value.Error($"Failed signing operation checking document state with ID [{document.Id}].", ex);
            }
            catch (UnauthorizedException ex)
            {
                commonErrorsDict[DocumentType.Withdrawal] = UIResources.UnauthorizedAccess;
                log.Value.Error($"Unauthorized access when operating on document with ID [{document.Id}]", ex);
            }
            catch (CallerException ex)
            {
                commonErrorsDict[DocumentType.Withdrawal] = UIResources.CallerError;
                log.Value.Error($"Error in ChestnyZnak caller when operating on a document with ID [{document.Id}].",
                    ex);
            }
            catch (Exception ex)
            {
                commonErrorsDict[DocumentType.Withdrawal] = ex.Message;
                log.Value.Error($"Error while checking Chestny znak document with ID [{document.Id}].", ex);
            }
            finally
            {
                commonMarkDataContext.Value.UpdateWithdrawalDocumentRequestDateTime(document.Id);
            }
        }

        /// <summary>
        /// Requires a non-blank INN and exactly one of KPP and FIAS id. For example, a KPP with a
        /// blank FIAS id passes, both blank fails, and both set fails. Each failure logs an error
        /// and returns false.
        /// </summary>
        private bool CanCreateDocument(Guid documentId, string inn, string kpp, string fiasId)
        {
            if (string.IsNullOrWhiteSpace(inn))
            {
                log.Value.Error(
                    $"Error while creation in Chestny znak document with ID [{documentId}]: Не задан один из обязательных параметров: ИНН.");
                return false;
            }

            // Both blank fails.
            if (string.IsNullOrWhiteSpace(kpp) && string.IsNullOrWhiteSpace(fiasId))
            {
                log.Value.Error(
                    $"Error while creation in Chestny znak document with ID [{documentId}]: Не задан один из обязательных параметров: КПП или ФИАС ID.");
                return false;
            }

            // Both set fails; the model can carry only one of them.
            if (!string.IsNullOrWhiteSpace(kpp) && !string.IsNullOrWhiteSpace(fiasId))
            {
                log.Value.Error(
                    $"Error while creation in Chestny znak document with ID [{documentId}]: Заданы одновременно КПП и ФИАС ID, необходимо задать одно из двух.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs a normal processing pass limited to the given ids, inside the same semaphore as the
        /// background loop.
        /// </summary>
        private async Task SendSelectedDocumentsAsync(params Guid[] ids)
        {
            await ProcessDocuments(ids);
        }
        
        /// <summary>
        /// With no ids the params array is empty, and ProcessDocuments then treats it as a request
        /// to process all eligible documents.
        /// </summary>
        public void SendSelectedDocuments(params Guid[] ids)
        {
            try
            {
                SendSelectedDocumentsAsync(ids).Wait();
            }
            catch (AggregateException ae)
            {
                throw ae.Flatten().InnerExceptions.FirstOrDefault() ?? ae;
            }
        }

        /// <summary>
        /// Deletes one keg-connection document, but only while no pass holds the semaphore, only
        /// while the document is in Default, and only if no keg tap carries its mark.
        /// </summary>
        private async Task DeleteSelectedDocumentAsync(Guid documentId)
        {
            // A count other than 1 means another holder is busy, so deletion is refused at once
            // instead of waiting for that holder to finish.
            if (semaphoreProcessDocuments.CurrentCount != 1)
            {
                throw new Exception(UIResources.CannotDeleteBecauseOfDocumentsAlreadySync);
            }
            await semaphoreProcessDocuments.WaitAsync().ConfigureAwait(false);
            try
            {
                log.Value.Info($"Start delete Chestny znak document with ID [{documentId}].");
                // Only keg-connection documents are searched. SingleOrDefault throws if two
                // documents share the id.
                var documentForDeleting = kegFillingDataContext.Value.GetAllDocuments().SingleOrDefault(d => d.Id == documentId);
                if (documentForDeleting == null)
                {
                    throw new Exception(UIResources.DocumentNotFound);
                }
                // Only documents never sent can be deleted. The message names the current state
                // and the required one.
                if (documentForDeleting.ChestnyZnakState != ChestnyZnakDocumentInfoState.Default)
                {
                    throw new Exception(string.Format(UIResources.CannotDeleteDocumentInStatusFormat, documentForDeleting.ChestnyZnakState.GetUserString(), ChestnyZnakDocumentInfoState.Default.GetUserString()));
                }
                // The tap is matched by commodity mark, so a keg still mounted on a tap blocks
                // deletion.
                var kegTapWithDocumentForDeletion = kegFillingDataContext.Value.GetAllKegTaps().FirstOrDefault(d => d.CommodityMark == documentForDeleting.CommodityMark);
                if (kegTapWithDocumentForDeletion != null)
                {
                    throw new Exception(string.Format(UIResources.CannotDeleteDocumentOnTapFormat, kegTapWithDocumentForDeletion.Name));
                }
                kegFillingDataContext.Value.RemoveDocuments(new List<Guid> { documentForDeleting.Id });
                log.Value.Info($"Successful delete Chestny znak document with ID [{documentId}].");
            }
            catch (Exception ex)
            {
                log.Value.Error($"Error while delete Chestny znak document with ID [{documentId}].", ex);
                // Every failure, including the user-facing refusals above, is logged and rethrown
                // unchanged for DeleteSelectedDocument to unwrap.
                throw;
            }
            finally
            {
                semaphoreProcessDocuments.Release();
            }
        }

        /// <summary>
        /// Blocks until deletion finishes and rethrows the first inner exception, so the caller
        /// receives the message built in DeleteSelectedDocumentAsync.
        /// </summary>
        public void DeleteSelectedDocument(Guid documentId)
        {
            try
            {
                DeleteSelectedDocumentAsync(documentId).Wait();
            }
            catch (AggregateException ae)
            {
                throw ae.Flatten().InnerExceptions.FirstOrDefault() ?? ae;
            }
        }

        /// <summary>
        /// Returns null before the first attempt for a type, an empty string after an attempt with
        /// no type-wide error, and otherwise the stored message.
        /// </summary>
        public string GetCommonError(DocumentType documentType)
        {
            return commonErrorsDict[documentType];
        }

        /// <summary>
        /// Cancels the loop, waits for it and any running pass to end, and then disposes the task
        /// and the semaphore.
        /// </summary>
        public void Dispose()
        {
            cts?.Cancel();
            // The wait ends after SenderTask has left its loop and awaited its last pass, so the
            // semaphore is not released while that pass could still use it.
            sendingDocumentTask.Wait();
            sendingDocumentTask.Dispose();
            semaphoreProcessDocuments.Dispose();
        }
    }
}
