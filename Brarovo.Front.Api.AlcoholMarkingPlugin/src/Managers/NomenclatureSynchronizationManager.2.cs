/*
 * On the main terminal only, this keeps the local alcohol product records in step with the
 * server's nomenclature. Product change notifications mark the data as stale and record when the
 * first change arrived. A background loop checks every 30 seconds whether an automatic load is
 * allowed and then calls LoadNomenclature, which can also be called directly. Two locks are
 * involved: nomenclatureLoadingSyncObj makes a second concurrent load throw, and
 * lastSyncStateSyncObj guards the timing state and is held for the whole load. Dispose ends the
 * subscription and the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Extensions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Managers
{
    internal sealed class NomenclatureSynchronizationManager : INomenclatureSynchronizationManager, IDisposable
    {
        /// <summary>
        /// Stays null on non-main terminals, which is why Dispose uses a null-conditional call.
        /// </summary>
        private readonly CompositeDisposable subscriptions;
        private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        /// <summary>
        /// Resolved when the object is constructed, unlike the lazily resolved services around it.
        /// </summary>
        private readonly IOperationServiceInternal operationServiceInternal = PluginContext.Services.GetService<IOperationServiceInternal>();
        private readonly Lazy<ICommonDbOperations> commonDbOperations = new Lazy<ICommonDbOperations>(() => ContainerService.Instance.Resolve<ICommonDbOperations>());
        private readonly Lazy<IKegTapAndAmountDbOperations> kegTapAndAmountDbOperations = new Lazy<IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());
        private readonly Lazy<IConfigService> configService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());

        private const int TimeoutSecondsCheckNeedSync = 30;
        /// <summary>
        /// Set in the finally block of LoadNomenclature, so a failed load also pushes back the next
        /// automatic attempt by a full period.
        /// </summary>
        private DateTime? lastSyncTime;
        private readonly object lastSyncStateSyncObj = new object();
        /// <summary>
        /// Keeps the time of the earliest change since the last successful load; it is cleared only
        /// when a load completes.
        /// </summary>
        private DateTime? lastProductChangedEventTime;
        private bool isNeedUpdate;
        private readonly Task updateNomenclatureTask;

        private readonly object nomenclatureLoadingSyncObj = new object();
        private bool isNomenclatureLoading;

        private readonly CancellationTokenSource cts = new CancellationTokenSource();

        public NomenclatureSynchronizationManager()
        {
            // On other terminals the constructor returns early, so no loop task is started and no
            // notifications are subscribed.
            if (!PluginContext.Operations.GetHostTerminalSettings().IsMainTerminal)
            {
                this.log.Value.Info("Nomenclature synchronization start only on MainTerminal.");
                return;
            }

            subscriptions = new CompositeDisposable();
            subscriptions.Add(PluginContext.Notifications.ProductChanged.Subscribe(ProductChanged));

            // The token only stops the task from starting if it is already cancelled; the loop
            // checks cancellation itself.
            updateNomenclatureTask = Task.Run(UpdateNomenclatureMethod, cts.Token);
        }

        private async Task UpdateNomenclatureMethod()
        {
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    // On Dispose the delay throws TaskCanceledException, which is logged below,
                    // and the while condition then ends the loop.
                    await Task.Delay(TimeSpan.FromSeconds(TimeoutSecondsCheckNeedSync), cts.Token);

                    var config = configService.Value.GetConfig();

                    // If none of the three alcohol features is enabled, no automatic load happens,
                    // whatever the change state.
                    if (!config.IsUseDraughtBeer && !config.IsUseStrongAlcohol && !config.IsUsePackedBeer)
                        continue;

                    lock (lastSyncStateSyncObj)
                    {
                        var nowDateTime = DateTime.Now;

                        // Using continue inside the lock releases it before the next delay. The
                        // auto-sync flag is read from a fresh config call.
                        if (!isNeedUpdate ||
                            !CanLoadNomenclature(nowDateTime) ||
                            !configService.Value.GetConfig().IsAutoSyncNomenclature)
                        {
                            continue;
                        }
                    }

                    this.log.Value.Info("Load nomenclature by auto synchronization.");
                    // Called outside the lock because LoadNomenclature takes lastSyncStateSyncObj
                    // itself. Its exceptions land in the general catch, so the loop keeps running.
                    LoadNomenclature();
                }
                catch (TaskCanceledException e)
                {
                    this.log.Value.Info($"{nameof(updateNomenclatureTask)} cancelled. {e}");
                }
                catch (Exception e)
                {
                    this.log.Value.Error("Exception occurred in SenderTask", e);
                }
            }
        }

        private void ProductChanged(IProduct product)
        {
            try
            {
                lock (lastSyncStateSyncObj)
                {
                    isNeedUpdate = true;
                    // The ??= keeps the earliest time, so a steady stream of changes cannot
                    // postpone the wait window indefinitely.
                    lastProductChangedEventTime ??= DateTime.Now;
                }
            }
            catch (Exception e)
            {
                this.log.Value.Error("Error while automatic nomenclature Synchronization." + Environment.NewLine
                                                                                 + e.ExceptionMessages());
            }
        }

        /// <summary>
        /// Called with lastSyncStateSyncObj held. Example: with a 5-minute wait and a change at
        /// 12:00, a check at 12:03 returns false and a check at 12:05 passes. With a configured
        /// period of 3 it is raised to 10, so if the last sync was at 11:58, a check at 12:05 (7
        /// minutes) returns false.
        /// </summary>
        private bool CanLoadNomenclature(DateTime nowDateTime)
        {
            Config config = configService.Value.GetConfig();

            if (isNomenclatureLoading)
            {
                return false;
            }

            if (lastProductChangedEventTime != null)
            {
                var timeSpanAfterLastProductChange = nowDateTime - lastProductChangedEventTime;

                // Check time that elapsed since the last product change
                var timeSpanTotalMinutesConfigValue = TimeSpan.FromMinutes(config.WaitBeforeSyncNomenclatureMinutes);

                if (timeSpanAfterLastProductChange < timeSpanTotalMinutesConfigValue)
                {
                    return false;
                }
            }

            var checkPeriodMinutes = config.PeriodMinutesSyncNomenclature;

            if (checkPeriodMinutes < 10)
                checkPeriodMinutes = 10;

            return lastSyncTime == null ||
                   nowDateTime - lastSyncTime.Value >= TimeSpan.FromMinutes(checkPeriodMinutes);
        }

        /// <summary>
        /// Returns the number of records saved. Throws NomenclatureGettingException if a load is
        /// already running or if the server call fails.
        /// </summary>
        public int LoadNomenclature()
        {
            lock (nomenclatureLoadingSyncObj)
            {
                if (isNomenclatureLoading)
                {
                    throw new NomenclatureGettingException("Невозможно загрузить номенклатуру! Номенклатура уже загружается.");
                }

                // The flag is set before lastSyncStateSyncObj is taken, so CanLoadNomenclature
                // rejects an automatic load while a manual one is under way.
                isNomenclatureLoading = true;
            }

            // ProductChanged blocks on this lock until the load ends, so a change that arrives
            // during the load sets isNeedUpdate again after it has been reset, and the change is
            // not lost.
            lock (lastSyncStateSyncObj)
            {
                try
                {
                    this.log.Value.Info("Start get products from server.");
                    
                    IReadOnlyCollection<Brarovo.Front.Api.Data.DataTransferObjects.AlcoholMarkingProduct> serverNomenclature;

                    try
                    {
                        serverNomenclature = operationServiceInternal.GetAlcoholMarkingPluginNomenclature();
                    }
                    catch (Exception ex)
                    {
                        throw new NomenclatureGettingException(UIResources.ErrorWhileGetAlcoholMarkingPluginNomenclature, ex);
                    }

                    this.log.Value.Info($"End get products from server. Count got products: {serverNomenclature.Count}");

                    // Keeps items whose type, by enum value, lies between DraughtBeer and one past
                    // CocktailDraughtBeer. Expiration is converted from milliseconds to whole
                    // hours; for example, 86,400,000 ms becomes 24. isUse starts true and is
                    // overwritten only when a stored record matches.
                    var loadedProducts = serverNomenclature
                                         .Where(i => i.GetAlcoholProductType() >= AlcoholProductType.DraughtBeer &&
                                                     i.GetAlcoholProductType() <= AlcoholProductType.CocktailDraughtBeer + 1)
                                         .Select(i => new MenuItemProductInfoEntityItem(
                                                     i.RawProductId,
                                                     i.RawProductSku,
                                                     i.NameOnTap,
                                                     i.SaleItemId,
                                                     i.SaleItemSizeId,
                                                     i.LitresInPortion,
                                                     i.Comment,
                                                     i.GetAlcoholProductType(),
                                                     i.ExpirationDate == null
                                                         ? (int?)null
                                                         : Convert.ToInt32(TimeSpan
                                                                           .FromMilliseconds(i.ExpirationDate.Value)
                                                                           .TotalHours),
                                                     isUse: true))
                                         .ToList();

                    // Counted before the loop below rewrites the types, so this reports how many
                    // items are about to be converted.
                    this.log.Value.Info($"Count CocktailDraughtBeer products, which converted into DraughtBeer: {loadedProducts.Count(i => i.AlcoholProductType == AlcoholProductType.CocktailDraughtBeer)}");
                    
                    var menuItemProductInfosFromDb = commonDbOperations.Value.GetAllMenuItemProductInfos();

                    foreach (var productToDb in loadedProducts)
                    {
                        // The conversion happens before matching, so stored records are compared
                        // against the DraughtBeer type.
                        if (productToDb.AlcoholProductType == AlcoholProductType.CocktailDraughtBeer)
                        {
                            productToDb.AlcoholProductType = AlcoholProductType.DraughtBeer;
                        }

                        // The first attempt matches on menu item, raw product and size; a single
                        // match copies the stored settings.
                        var productsByMenuProductIdAndRawId = menuItemProductInfosFromDb.Where(p =>
                            p.MenuItemId == productToDb.MenuItemId &&
                            p.RawProductId == productToDb.RawProductId &&
                            p.SizeId == productToDb.SizeId).ToList();

                        if (productsByMenuProductIdAndRawId.Count == 1)
                        {
                            ApplyIsUseAndExpirationFromOldProduct(productToDb, productsByMenuProductIdAndRawId.Single());
                            continue;
                        }

                        // This narrows the same candidates with more fields. If the first step
                        // found none, this finds none too. With zero or several matches, the
                        // server values and isUse true are kept.
                        var productsByCommentAndName = productsByMenuProductIdAndRawId.Where(existedProduct =>
                            existedProduct.AlcoholProductType == productToDb.AlcoholProductType &&
                            existedProduct.Comment == productToDb.Comment &&
                            existedProduct.RawProductArt == productToDb.RawProductArt &&
                            existedProduct.RawProductName == productToDb.RawProductName &&
                            existedProduct.Volume == productToDb.Volume).ToList();

                        if (productsByCommentAndName.Count == 1)
                        {
                            ApplyIsUseAndExpirationFromOldProduct(productToDb, productsByCommentAndName.Single());
                        }
                    }

                    kegTapAndAmountDbOperations.Value.UpdateMenuItemProductInfos(loadedProducts);

                    this.log.Value.Info($"End save products in DB. Count saved products: {loadedProducts.Count}.");

                    // Reached only on success, so a failed load leaves the stale flag set for the
                    // next automatic attempt.
                    isNeedUpdate = false;
                    lastProductChangedEventTime = null;

                    return loadedProducts.Count;
                }
                finally
                {
                    // Always releases the loading flag, even when the fetch or save throws;
                    // otherwise every later load would throw.
                    lock(nomenclatureLoadingSyncObj)
                    {
                        isNomenclatureLoading = false;
                    }

                    lastSyncTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// IsUse is always taken from the stored record. Expiration is taken only when the stored
        /// value is non-null, so a stored null keeps the server's value.
        /// </summary>
        private void ApplyIsUseAndExpirationFromOldProduct(IMenuItemProductInfoEntityItem productToDb, IMenuItemProductInfoEntityItem existedProduct)
        {
            productToDb.IsUse = existedProduct.IsUse;

            if (existedProduct.Expiration != null)
            {
                productToDb.Expiration = existedProduct.Expiration;
            }
        }

        public void Dispose()
        {
            subscriptions?.Dispose();
            // Cancels the loop but does not wait for the running task to finish.
            cts.Cancel();
            cts.Dispose();
        }
    }
}
