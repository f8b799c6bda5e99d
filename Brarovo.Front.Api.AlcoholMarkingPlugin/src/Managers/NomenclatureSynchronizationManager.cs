/*
 * Keeps a local table of alcohol-marked menu products in step with the server nomenclature, both
 * when asked through LoadNomenclature and from a background loop. On the main terminal the
 * constructor subscribes to product-change notifications, which only raise flags under
 * lastSyncStateSyncObj, and starts a loop that calls RunSyncIteration every 30 seconds. An
 * iteration loads only when a change is pending, the wait and period limits from the config have
 * passed, and auto sync is on. A load fetches products, keeps the marked types, carries IsUse and
 * expiration over from matching stored rows, and saves them. Loop errors are logged once per
 * distinct exception chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.DataTransferObjects;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Managers
{
    /// <summary>
    /// A single load at a time is enforced by the isNomenclatureLoading flag; a second caller gets
    /// a NomenclatureGettingException instead of waiting.
    /// </summary>
    public sealed class NomenclatureSynchronizationManager : INomenclatureSynchronizationManager
    {
        #region Fields

        /// <summary>
        /// Starts as an empty set so Dispose works on any terminal; on the main terminal the
        /// constructor replaces it with one holding the ProductChanged subscription.
        /// </summary>
        internal readonly CompositeDisposable subscriptions;
        internal readonly object lastSyncStateSyncObj = new object();
        internal readonly object nomenclatureLoadingSyncObj = new object();
        internal readonly INomenclatureSynchronizationManagerDependencies deps;

        /// <summary>
        /// Seconds the background loop sleeps between checks, so an allowed load can begin up to
        /// this long after the wait and period limits pass.
        /// </summary>
        private const int TimeoutSecondsCheckNeedSync = 30;

        /// <summary>
        /// Set after every load attempt, including failed ones, so a failed load also waits out a
        /// full period before the loop retries.
        /// </summary>
        internal DateTime? lastSyncTime;
        /// <summary>
        /// Time of the first product change since the last successful load; later changes leave it
        /// alone, so a stream of edits cannot push the load back forever.
        /// </summary>
        internal DateTime? lastProductChangedEventTime;
        internal bool isNeedUpdate;
        /// <summary>
        /// Stays null on terminals that are not the main terminal, because the constructor returns
        /// before starting the loop.
        /// </summary>
        internal readonly Task updateNomenclatureTask;
        internal readonly CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Guarded by nomenclatureLoadingSyncObj when written; it is read by CanLoadNomenclature to
        /// skip the loop while a manual load runs.
        /// </summary>
        internal bool isNomenclatureLoading;

        // Последняя ошибка цикла авто-синхронизации и признак: была ли она при загрузке номенклатуры.
        // Одинаковые ошибки в лог не пишем; если цикл работал без ошибки, а потом ошибка повторилась — пишем снова.
        private readonly object loopErrorSync = new object();
        /// <summary>
        /// True when the remembered error was thrown while loading, false when it came from earlier
        /// steps such as reading the config.
        /// </summary>
        private bool isLastLoopErrorFromLoad;
        private string lastLoopError;

        #endregion

        #region Constructor

        /// <summary>
        /// Only the main terminal subscribes and starts the loop; other terminals get an inert
        /// instance whose LoadNomenclature still works on request.
        /// </summary>
        public NomenclatureSynchronizationManager(INomenclatureSynchronizationManagerDependencies deps)
        {
            this.deps = deps;
            subscriptions = new CompositeDisposable();

            if (!deps.PluginOperations.Value.GetHostTerminalSettings().IsMainTerminal)
            {
                deps.Log.Value.Info("Nomenclature synchronization start only on MainTerminal.");
                return;
            }

            subscriptions = new CompositeDisposable
            {
                deps.PluginNotifications.Value.ProductChanged.Subscribe(ProductChanged),
            };

            // The token only cancels the start if already cancelled; the loop itself stops through
            // the cts checks inside.
            updateNomenclatureTask = Task.Run(UpdateNomenclatureMethod, cts.Token);
        }

        #endregion

        #region Auto Synchronization

        private async Task UpdateNomenclatureMethod()
        {
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    // Cancellation from Dispose ends the delay with TaskCanceledException, logged
                    // once; continue then re-tests the loop condition, which is now false, so the
                    // loop exits.
                    await Task.Delay(TimeSpan.FromSeconds(TimeoutSecondsCheckNeedSync), cts.Token)
                        .ConfigureAwait(false);
                }
                catch (TaskCanceledException taskCanceledException)
                {
                    deps.Log.Value.Info(
                        $"{nameof(updateNomenclatureTask)} cancelled. {taskCanceledException}");

                    continue;
                }

                // Runs only after a full delay; exceptions are caught inside, so one failed
                // iteration never ends the loop.
                RunSyncIteration();
            }
        }
        
        // Тело итерации цикла вынесено отдельно — чтобы его можно было гонять
        // тестами без Task.Delay
        internal void RunSyncIteration()
        {
            // Tells the catch block whether the failure came from LoadNomenclature or from the
            // steps before it.
            var isLoadingNomenclature = false;
            try
            {
                // Reaching past this call means the config read worked, so an earlier non-load
                // error is treated as gone.
                var currentDataBaseConfig = deps.ConfigService.Value.GetConfig();

                // Цикл снова работает штатно — позволяем залогировать такую
                // ошибку при следующем возникновении
                lock (loopErrorSync)
                {
                    if (lastLoopError != null && !isLastLoopErrorFromLoad)
                    {
                        MarkLoopRestored();
                    }
                }

                // With none of the three marking modes on, the iteration does nothing, not even
                // the change and period checks.
                if (!currentDataBaseConfig.IsUseDraughtBeer
                    && !currentDataBaseConfig.IsUseStrongAlcohol
                    && !currentDataBaseConfig.IsUsePackedBeer)
                {
                    return;
                }

                lock (lastSyncStateSyncObj)
                {
                    var currentDateTime = DateTime.Now;
                    // The config is read again here so the auto-sync switch is checked at the same
                    // moment as the timing state; the lock is released before loading, and a
                    // concurrent manual load is caught by the loading flag.
                    if (!isNeedUpdate
                        || !CanLoadNomenclature(currentDateTime)
                        || !deps.ConfigService.Value.GetConfig().IsAutoSyncNomenclature)
                    {
                        return;
                    }
                }
                // В штатном режиме информационный лог пишется на каждую попытку загрузки
                // номенклатуры; если предыдущая попытка завершилась ошибкой загрузки,
                // информационные сообщения не пишем
                bool isRepeatedLoadError;
                lock (loopErrorSync)
                {
                    isRepeatedLoadError = lastLoopError != null && isLastLoopErrorFromLoad;
                }
                // Suppressing these info lines while loads keep failing stops the log from filling
                // every 30 seconds with start messages of attempts known to fail.
                if (!isRepeatedLoadError)
                {
                    deps.Log.Value.Info("Load nomenclature by auto synchronization.");
                }

                isLoadingNomenclature = true;
                // Also passes the flag down so the start message inside the load is skipped on
                // repeated load errors.
                LoadNomenclature(!isRepeatedLoadError);

                lock (loopErrorSync)
                {
                    // Clears whatever error is still remembered once a load has completed in this
                    // iteration.
                    if (lastLoopError != null)
                    {
                        MarkLoopRestored();
                    }
                }
            }
            catch (Exception e)
            {
                // Example key: an InvalidOperationException "A" wrapping a TimeoutException "B"
                // gives "System.InvalidOperationException: A -> System.TimeoutException: B".
                var errorKey = GetErrorKey(e);
                lock (loopErrorSync)
                {
                    // Updated even for a repeated error so the next iteration knows whether to
                    // suppress start messages.
                    isLastLoopErrorFromLoad = isLoadingNomenclature;

                    // Авто-синхронизация: если ошибка та же самая, что писали раньше, —
                    // не дублируем её в лог
                    if (errorKey == lastLoopError)
                    {
                        return;
                    }
                    lastLoopError = errorKey;
                }

                deps.Log.Value.Error(
                    "Exception occurred in nomenclature auto synchronization task. The same error is not repeated in the log until it changes.",
                    e);
            }
        }

        // Текст ошибки с учётом всей цепочки вложенных исключений: ошибки, в которых
        // меняется только id или имя продукта, дают разный ключ
        private static string GetErrorKey(Exception e)
        {
            // Walks InnerException until null, so every level's type and message is part of the
            // key.
            var parts = new List<string>();
            for (var current = e; current != null; current = current.InnerException)
            {
                parts.Add($"{current.GetType().FullName}: {current.Message}");
            }
            return string.Join(" -> ", parts);
        }

        // Сбрасывает состояние запоминания ошибки — цикл снова работает штатно,
        // при следующей повторной ошибке она будет залогирована
        private void MarkLoopRestored()
        {
            // Callers must hold loopErrorSync; this only clears the fields and logs the recovery
            // once.
            lastLoopError = null;
            isLastLoopErrorFromLoad = false;

            deps.Log.Value.Info("Nomenclature auto synchronization task restored after error.");
        }

        #region Synchronization Parameters

        /// <summary>
        /// Called from the ProductChanged notification; it only marks work as pending and never
        /// loads itself, leaving the load to the next loop iteration.
        /// </summary>
        internal void ProductChanged(IProduct product)
        {
            try
            {
                lock (lastSyncStateSyncObj)
                {
                    isNeedUpdate = true;
                    if (lastProductChangedEventTime.HasValue == false)// Если когда то произошло изменение продукта, то сбрасываем только после синхронизации.
                        lastProductChangedEventTime = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error("Error while automatic nomenclature Synchronization." +
                    Environment.NewLine + ex.ExceptionMessages());
            }
        }

        /// <summary>
        /// Must be called under lastSyncStateSyncObj. Example with a 5 minute wait and 60 minute
        /// period: change at 10:00, now 10:03 gives false; now 10:06 with last sync 09:30 gives
        /// false; last sync 09:00 gives true; no sync yet gives true.
        /// </summary>
        internal bool CanLoadNomenclature(DateTime nowDateTime)
        {
            var currentDataBaseConfig = deps.ConfigService.Value.GetConfig();
            if (isNomenclatureLoading)
                return false;

            // With no pending change time only the period limit applies.
            if (lastProductChangedEventTime.HasValue)
            {
                var isWaitPeriodOver = nowDateTime - lastProductChangedEventTime >=
                    TimeSpan.FromMinutes(currentDataBaseConfig.GetWaitBeforeSyncNomenclatureMinutes());
                if (isWaitPeriodOver is false)
                    return false;
            }

            var lastPeriodIsOver = lastSyncTime.HasValue is false ||
                (nowDateTime - lastSyncTime.Value) >= TimeSpan.FromMinutes(currentDataBaseConfig.GetPeriodMinutesSyncNomenclature());

            return lastPeriodIsOver;
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Manual entry point; returns the number of rows saved and rethrows any failure to the
        /// caller.
        /// </summary>
        public int LoadNomenclature()
        {
            return LoadNomenclature(true);
        }

        /// <summary>
        /// The loading flag is set under its own short lock so a second caller fails fast, while
        /// lastSyncStateSyncObj is then held for the whole load, making ProductChanged and loop
        /// checks wait until it ends.
        /// </summary>
        private int LoadNomenclature(bool logStart)
        {
            lock (nomenclatureLoadingSyncObj)
            {
                if (isNomenclatureLoading)
                    throw new NomenclatureGettingException("Невозможно загрузить номенклатуру! Номенклатура уже загружается.");
                isNomenclatureLoading = true;
            }

            lock (lastSyncStateSyncObj)
            {
                bool isSuccess = false;
                try
                {
                    if (logStart)
                    {
                        deps.Log.Value.Info($"Start get products from server.");
                    }

                    IReadOnlyCollection<AlcoholMarkingProduct> alcoholMarkingProductsTemp;
                    try
                    {
                        // Any fetch failure is wrapped with a localized message, keeping the
                        // server exception as inner so GetErrorKey still sees it.
                        alcoholMarkingProductsTemp =
                            deps.NomenclatureService.Value.GetAlcoholMarkingPluginNomenclature();
                    }
                    catch (Exception e)
                    {
                        throw new NomenclatureGettingException(
                            UIResources.ErrorWhileGetAlcoholMarkingPluginNomenclature, e);
                    }

                    deps.Log.Value.Info($"End get products from server. Count got products: {alcoholMarkingProductsTemp.Count}");

                    // Only the five marked types are kept. Expiration arrives in milliseconds and
                    // becomes whole hours via Convert.ToInt32, which rounds half to even:
                    // 172800000 ms gives 48, 9000000 ms (2.5 h) gives 2.
                    List<MenuItemProductInfoEntityItem> productsToDb = alcoholMarkingProductsTemp
                        .Where(i => i.GetAlcoholProductType() is AlcoholProductType.DraughtBeer
                                    or AlcoholProductType.StrongAlcohol
                                    or AlcoholProductType.PackedBeer
                                    or AlcoholProductType.CocktailDraughtBeer
                                    or AlcoholProductType.CocktailStrongAlcohol)
                        .Select(i => new MenuItemProductInfoEntityItem(i.RawProductId, i.RawProductSku,
                            i.NameOnTap, i.SaleItemId, i.SaleItemSizeId, i.LitresInPortion, i.Comment,
                            i.GetAlcoholProductType(),
                            i.ExpirationDate.HasValue
                                ? Convert.ToInt32(TimeSpan.FromMilliseconds(i.ExpirationDate.Value).TotalHours)
                                : null, true))
                        .ToList();

                    deps.Log.Value.Info(
                        $"Count CocktailDraughtBeer products, which converted into DraughtBeer: {productsToDb.Count(i => i.AlcoholProductType == AlcoholProductType.CocktailDraughtBeer)}");

                    // Cocktail draught beer is counted in the log above before being stored as
                    // plain draught beer; cocktail strong alcohol keeps its type.
                    foreach (var product in productsToDb.Where(x => x.AlcoholProductType == AlcoholProductType.CocktailDraughtBeer))
                    {
                        product.AlcoholProductType = AlcoholProductType.DraughtBeer;
                    }

                    // Stored settings are merged before the save, so a reload does not lose
                    // switched-off rows or set expirations.
                    var oldProducts = deps.CommonDbOperations.Value.GetAllMenuItemProductInfos();
                    ApplyIsUseAndExpirationFromOldProducts(productsToDb, oldProducts);

                    deps.KegTapAndAmountDbOperations.Value.UpdateMenuItemProductInfos(productsToDb);
                    deps.Log.Value.Info(
                        $"End save products in DB. Count saved products: {productsToDb.Count}.");
                    isSuccess = true;

                    return productsToDb.Count;
                }
                finally
                {
                    // The flag is cleared first so a later call can load even when the save or
                    // fetch threw.
                    lock (nomenclatureLoadingSyncObj)
                    {
                        isNomenclatureLoading = false;
                    }

                    lastSyncTime = DateTime.Now;
                    if (isSuccess)
                    {
                        // Only success clears the pending change and its time; on failure both
                        // stay set so the loop tries again after the period.
                        isNeedUpdate = false;
                        lastProductChangedEventTime = null;

                        // Загрузка снова прошла успешно — позволяем залогировать
                        // такую ошибку при следующем возникновении
                        lock (loopErrorSync)
                        {
                            if (lastLoopError != null && isLastLoopErrorFromLoad)
                            {
                                MarkLoopRestored();
                            }
                        }
                    }
                    else
                    {
                        isNeedUpdate = true;

                        if (lastProductChangedEventTime.HasValue == false)// Если когда то произошло изменение продукта, то сбрасываем только после синхронизации.
                            lastProductChangedEventTime = DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// Matches each new row to at most one stored row, from the strictest key to the loosest,
        /// so every stored row's settings are used once.
        /// </summary>
        internal void ApplyIsUseAndExpirationFromOldProducts(
            IReadOnlyList<IMenuItemProductInfoEntityItem> productsToDb,
            IEnumerable<IMenuItemProductInfoEntityItem> oldProducts)
        {
            var oldRows = (oldProducts ?? Enumerable.Empty<IMenuItemProductInfoEntityItem>())
                .Where(x => x != null).ToList() ?? new List<IMenuItemProductInfoEntityItem>();

            // Rows are removed from this index as they are used, so the later row and dish passes
            // only see rows no exact match took.
            var oldByExact = new UnmatchedOldRows(oldRows);

            // Количество строк с тем же полным ключом в БД и в номенклатуре (дубли).
            var oldDuplicateCounts = oldRows.GroupBy(ExactKey).ToDictionary(x => x.Key, x => x.Count());
            // Counts are taken once, before matching, and are not lowered as rows are used.
            var newDuplicateCounts = productsToDb.GroupBy(ExactKey).ToDictionary(x => x.Key, x => x.Count());

            var newRowsWithoutPrevious = new List<IMenuItemProductInfoEntityItem>();

            foreach (var productToDb in productsToDb)
            {
                var exactKey = ExactKey(productToDb);

                // 1. Полное совпадение — пытаемся подобрать не занятую строку БД
                var oldMatched = oldByExact.ByExact(exactKey);
                // No stored row with the full key is left; the row waits for the looser passes.
                if (!oldMatched.Any())
                {
                    newRowsWithoutPrevious.Add(productToDb);
                    continue;
                }

                // The key exists here because a match was found. Example: three stored rows with
                // one key, one switched off, and one new row: 3 > 1, so the switched-off row is
                // picked.
                if (oldDuplicateCounts[exactKey] > newDuplicateCounts[exactKey])
                {
                    TryApplyFromCandidates(productToDb, oldMatched, oldByExact);
                    continue;
                }

                // 2. Дублей в БД не больше, чем в номенклатуре — берём первую свободную строку
                ApplyIsUseAndExpirationFromOldProduct(productToDb, oldMatched[0]);
                // With equal or fewer stored duplicates, rows pair up in stored order, and each
                // used row leaves the index so the next duplicate gets the next one.
                oldByExact.Remove(oldMatched[0]);
            }

            // 3. Для оставшихся новых строк каскадно понижаем требования к совпадению:
            //    сначала по строке меню, затем по блюду (использованные строки пропускаем).
            newRowsWithoutPrevious.RemoveAll(
                x => TryApplyFromCandidates(x, oldByExact.ByRow(RowKey(x)), oldByExact));

            // RemoveAll keeps only rows the predicate failed on, so this dish pass sees only rows
            // the row-key pass left unmatched.
            newRowsWithoutPrevious.RemoveAll(
                x => TryApplyFromCandidates(x, oldByExact.ByDish(DishKey(x)), oldByExact));

            // Rows still here keep the values set when they were built from the server data.
            if (newRowsWithoutPrevious.Any())
            {
                deps.Log.Value.Info(
                    $"New nomenclature rows without previous settings (enabled by default): {newRowsWithoutPrevious.Count}.");
            }
        }

        // Много исторических строк на один продукт — берём одну строку; если хоть одна выключена, то выключенную
        private bool TryApplyFromCandidates(
            IMenuItemProductInfoEntityItem productToDb,
            List<IMenuItemProductInfoEntityItem> candidates,
            UnmatchedOldRows oldByExact)
        {
            if (!candidates.Any())
            {
                return false;
            }

            // Example: candidates with IsUse true, false, true give false, and the first
            // switched-off row is taken; all true gives the first row.
            var isUse = candidates.All(x => x.IsUse);
            var candidate = candidates.First(x => x.IsUse == isUse);
            if (candidates.Count > 1)
            {
                deps.Log.Value.Info(
                    $"Nomenclature row (menuItemId: {productToDb.MenuItemId}, rawProductId: {productToDb.RawProductId}) has {candidates.Count} previous rows. IsUse = {isUse}.");
            }

            // Only one candidate is used; the rest stay in the index and may match other new rows.
            ApplyIsUseAndExpirationFromOldProduct(productToDb, candidate);
            oldByExact.Remove(candidate);
            return true;
        }

        private static (Guid MenuItemId, Guid RawProductId) DishKey(IMenuItemProductInfoEntityItem x)
            => (x.MenuItemId, x.RawProductId);

        private static (Guid MenuItemId, Guid RawProductId, Guid? SizeId) RowKey(IMenuItemProductInfoEntityItem x)
            => (x.MenuItemId, x.RawProductId, x.SizeId);

        /// <summary>
        /// Compared by value, so rows equal in all eight fields fall into one duplicate group.
        /// </summary>
        private static (Guid MenuItemId, Guid RawProductId, Guid? SizeId, AlcoholProductType AlcoholProductType,
            string Comment, string RawProductArt, string RawProductName, decimal Volume) ExactKey(
            IMenuItemProductInfoEntityItem x)
            => (x.MenuItemId, x.RawProductId, x.SizeId, x.AlcoholProductType, x.Comment, x.RawProductArt,
                x.RawProductName, x.Volume);
            
        /// <summary>
        /// IsUse is always copied; a stored null expiration keeps the value from the server.
        /// </summary>
        internal void ApplyIsUseAndExpirationFromOldProduct(IMenuItemProductInfoEntityItem productToDb,
            IMenuItemProductInfoEntityItem existedProduct)
        {
            productToDb.IsUse = existedProduct.IsUse;

            // Срок годности из БД переносим, только если он там задан
            if (existedProduct.Expiration.HasValue)
            {
                productToDb.Expiration = existedProduct.Expiration;
            }
        }

        #endregion

        /// <summary>
        /// The subscription goes first so no change arrives after shutdown; the cancel only ends
        /// the loop's delay and this method does not wait for the loop task.
        /// </summary>
        public void Dispose()
        {
            subscriptions.Dispose();
            cts.Cancel();
        }

        // Строки БД, к которым ещё не применены настройки из номенклатуры
        private sealed class UnmatchedOldRows
        {
            /// <summary>
            /// All three indexes hold the same row objects, grouped by the exact, row and dish
            /// keys.
            /// </summary>
            private readonly Dictionary<(Guid rawProductId, Guid menuItemId, Guid? sizeId, AlcoholProductType alcoholProductType, string comment, string rawProductArt, string rawProductName, decimal volume), List<IMenuItemProductInfoEntityItem>> byExact;
            private readonly Dictionary<(Guid rawProductId, Guid menuItemId, Guid? sizeId), List<IMenuItemProductInfoEntityItem>> byRow;
            private readonly Dictionary<(Guid rawProductId, Guid menuItemId), List<IMenuItemProductInfoEntityItem>> byDish;

            public UnmatchedOldRows(IReadOnlyCollection<IMenuItemProductInfoEntityItem> rows)
            {
                byExact = rows.GroupBy(ExactKey)
                    .ToDictionary(x => x.Key, x => x.ToList());
                byRow = rows.GroupBy(RowKey)
                    .ToDictionary(x => x.Key, x => x.ToList());
                byDish = rows.GroupBy(DishKey)
                    .ToDictionary(x => x.Key, x => x.ToList());
            }

            /// <summary>
            /// Tuple names differ from ExactKey's, but tuples match by position and type, so
            /// lookups with ExactKey values work.
            /// </summary>
            public List<IMenuItemProductInfoEntityItem> ByExact(
                (Guid, Guid, Guid?, AlcoholProductType, string, string, string, decimal) key) => Get(byExact, key);

            public List<IMenuItemProductInfoEntityItem> ByRow((Guid, Guid, Guid?) key) => Get(byRow, key);

            public List<IMenuItemProductInfoEntityItem> ByDish((Guid, Guid) key) => Get(byDish, key);

            /// <summary>
            /// Drops the row from all three indexes so a row taken at one level cannot be taken
            /// again at another.
            /// </summary>
            public void Remove(IMenuItemProductInfoEntityItem row)
            {
                Remove(byExact, ExactKey(row), row);
                Remove(byRow, RowKey(row), row);
                Remove(byDish, DishKey(row), row);
            }

            /// <summary>
            /// Returns a copy, so callers can keep iterating their candidates while Remove changes
            /// the stored list; a missing key gives an empty list.
            /// </summary>
            private static List<IMenuItemProductInfoEntityItem> Get<TKey>(
                Dictionary<TKey, List<IMenuItemProductInfoEntityItem>> index, TKey key)
                => index.TryGetValue(key, out var rows) ? rows.ToList() : new List<IMenuItemProductInfoEntityItem>();

            /// <summary>
            /// List.Remove drops only the first equal entry, so each call uses up one row.
            /// </summary>
            private static void Remove<TKey>(Dictionary<TKey, List<IMenuItemProductInfoEntityItem>> index,
                TKey key, IMenuItemProductInfoEntityItem row)
            {
                if (index.TryGetValue(key, out var rows))
                {
                    rows.Remove(row);
                }
            }
        }
    }
}
