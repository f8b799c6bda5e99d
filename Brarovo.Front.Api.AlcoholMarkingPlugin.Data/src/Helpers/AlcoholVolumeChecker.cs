/*
 * Works out, per raw product, how many millilitres of strong alcohol and cocktail liquor the open
 * orders still need after subtracting what each order has already written off. It then tests
 * whether that product's active open-for-bottling bottles can cover the need.
 * CheckAlcoholVolumeOrThrow drives the flow: GetRelevantOrders picks the orders,
 * GetRemainingRequiredVolumes sums the per-product needs, and CanAllocateVolumes splits each need
 * across three bottle pools. CheckAlcoholVolume wraps that flow and turns any exception into the
 * shared Failed result. The only mutable state is a flag that stops the "no menu items" message
 * from being logged repeatedly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers
{
    /// <summary>
    /// Проверяет, достаточно ли доступного объёма в открытых ОФБ для продуктов крепкого алкоголя и коктейлей из заказов.
    /// Если объёма для продукта недостаточно — возвращает список проблемных продуктов.
    /// </summary>
    public class AlcoholVolumeChecker
    {
        private readonly IAlcoholVolumeCheckerDependencies deps;
        /// <summary>
        /// Set when the "no menu items" message is first logged, so it is written once for each
        /// stretch of empty configuration. It is cleared as soon as menu items appear, so a later
        /// empty period logs again.
        /// </summary>
        private volatile bool isNoMenuItemsLogged;

        public AlcoholVolumeChecker(IAlcoholVolumeCheckerDependencies deps)
        {
            this.deps = deps;
        }

        /// <summary>
        /// Проверяет достаточность объёма для продуктов крепкого алкоголя и коктейлей в заказах, требующих объёма.
        /// Возвращает результат проверки с признаком успешного выполнения и списком имён проблемных продуктов.
        /// </summary>
        public virtual AlcoholVolumeCheckResult CheckAlcoholVolume(IOrder order)
        {
            try
            {
                return CheckAlcoholVolumeOrThrow(order);
            }
            catch (Exception ex)
            {
                // Every exception, including those from dependencies, ends here. Failed has
                // IsChecked false, so IsInsufficient is also false, and callers must read
                // IsChecked to tell a failed check from a passing one.
                deps.Log.Value.Error("Error while checking alcohol volumes: " + ex.Message, ex);
                return AlcoholVolumeCheckResult.Failed;
            }
        }

        /// <summary>
        /// With no order, all orders requiring volume are checked together. With an order, only
        /// that order's own needs are checked, and if it is not among the orders requiring volume
        /// the result is Sufficient.
        /// </summary>
        public virtual AlcoholVolumeCheckResult CheckAlcoholVolumeOrThrow(IOrder order = null)
        {
            var orders = GetRelevantOrders(order);

            var remainingRequired = GetRemainingRequiredVolumes(orders, out var productNames);

            // The map is empty when there are no relevant orders or no configured alcohol menu
            // items; in that case the bottle query is skipped.
            if (!remainingRequired.Any())
            {
                return AlcoholVolumeCheckResult.Sufficient;
            }

            // Загружаем все открытые ОФБ с доступным объёмом и группируем их по продукту
            var bottlesByProduct = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                .Where(x => (x.IsActiveInFront || x.IsActiveInUtm) && x.ContainsAvailableVolume())
                .GroupBy(x => x.ProductId)
                .ToDictionary(g => g.Key, g => g.ToList());

            var insufficientProductNames = new List<string>();

            foreach (var pair in remainingRequired)
            {
                var productId = pair.Key;
                var (requiredCocktail, requiredStrongAlcohol) = pair.Value;

                // A product whose two summed requirements are both zero or less needs no bottles
                // and is not reported.
                if (requiredCocktail <= 0 && requiredStrongAlcohol <= 0)
                {
                    continue;
                }

                // Names come from the configured menu items; a product without a name is reported
                // by its Guid text.
                var productName = productNames.TryGetValue(productId, out var name) ? name : productId.ToString();
                
                // bottlesByProduct holds only bottles active in front or UTM that have available
                // volume, so a missing key means the product has no usable bottle.
                if (!bottlesByProduct.TryGetValue(productId, out var bottles))
                {
                    deps.Log.Value.Warn($"Insufficient alcohol volume for product '{productName}' ({productId}): no bottles available");
                    insufficientProductNames.Add(productName);
                    continue;
                }

                if (!CanAllocateVolumes(bottles, requiredCocktail, requiredStrongAlcohol, productId))
                {
                    deps.Log.Value.Warn($"Insufficient alcohol volume for product '{productName}' ({productId}): cannot allocate required volumes across bottles");
                    insufficientProductNames.Add(productName);
                    continue;
                }
            }

            // Repeated product names are collapsed by the result's constructor.
            return new AlcoholVolumeCheckResult(isChecked: true, insufficientProductNames: insufficientProductNames);
        }

        /// <summary>
        /// Returns the millilitres still needed per raw product as (cocktail, strong alcohol),
        /// summed over all given orders. productNames maps each configured menu-item product to the
        /// first name seen for it, and it stays empty when the method returns early.
        /// </summary>
        internal Dictionary<Guid, (int requiredCocktailVolume, int requiredStrongAlcoholVolume)> GetRemainingRequiredVolumes(
            IReadOnlyList<IOrder> orders,
            out Dictionary<Guid, string> productNames)
        {
            var remainingVolumes = new Dictionary<Guid, (int, int)>();
            var names = new Dictionary<Guid, string>();
            productNames = names;

            if (!orders.Any())
            {
                return remainingVolumes;
            }

            var (strongAlcoholMenuItems, cocktailLiquorMenuItems) = GetUsedMenuItems();

            if (!strongAlcoholMenuItems.Any() && !cocktailLiquorMenuItems.Any())
            {
                if (!isNoMenuItemsLogged)
                {
                    isNoMenuItemsLogged = true;
                    deps.Log.Value.Info($"No alcohol menu items configured.");
                }

                return remainingVolumes;
            }

            // Reset so that a later return to an empty configuration is logged again.
            isNoMenuItemsLogged = false;

            foreach (var menuItemInfo in strongAlcoholMenuItems.Concat(cocktailLiquorMenuItems))
            {
                if (!names.ContainsKey(menuItemInfo.RawProductId))
                {
                    names[menuItemInfo.RawProductId] = menuItemInfo.RawProductName;
                }
            }

            // Each order's written-off volume is subtracted from that order's own requirements
            // before the totals are summed, so write-offs are matched to their order.
            foreach (var order in orders)
            {
                var productItems = order.Items.OfType<IOrderProductItem>().ToList();
                var saleData = StrongAlcoholOrderVolumeCalculator.GetOrderSaleDataWithStorned(
                    deps.OrderSaleDataOperations.Value,
                    order);

                var requiredStrongAlcoholItems = StrongAlcoholOrderVolumeCalculator.GetRequiredMl(
                    productItems,
                    strongAlcoholMenuItems,
                    includeDeleted: false);
                AddRemainingVolumes(remainingVolumes, requiredStrongAlcoholItems, saleData, isCocktail: false);

                // When the cocktail list is empty, the second GetRequiredMl pass is skipped and
                // only strong-alcohol volume accumulates.
                if (cocktailLiquorMenuItems.Any())
                {
                    var requiredCocktailLiquorItems = StrongAlcoholOrderVolumeCalculator.GetRequiredMl(
                        productItems,
                        cocktailLiquorMenuItems,
                        includeDeleted: false);
                    AddRemainingVolumes(remainingVolumes, requiredCocktailLiquorItems, saleData, isCocktail: true);
                }
            }

            return remainingVolumes;
        }

        private static void AddRemainingVolumes(
            Dictionary<Guid, (int, int)> remainingVolumes,
            List<(Guid rawProductId, Guid itemId, int volumeMl)> required,
            List<IOrderSaleDataEntityItem> saleData,
            bool isCocktail)
        {
            if (!required.Any())
            {
                return;
            }

            // Вычитаем уже списанный объём
            var writtenOffMl = StrongAlcoholOrderVolumeCalculator.GetWrittenOffMl(saleData, isCocktail);
            var remainingByProduct =
                StrongAlcoholOrderVolumeCalculator.SubtractWrittenOff(required, writtenOffMl);

            foreach (var (productId, _, volumeMl) in remainingByProduct)
            {
                AddVolume(remainingVolumes, productId, volumeMl, isCocktail);
            }
        }

        /// <summary>
        /// Front-only bottles count toward the cocktail need and UTM-only bottles toward the
        /// strong-alcohol need. Bottles active in both must cover whatever either side still lacks,
        /// and surplus in one dedicated pool never helps the other. Example: cocktail 300, strong
        /// 500, front-only 200, UTM-only 600, shared 150 leaves 100 + 0 = 100 to take from shared,
        /// which fits, so the result is true. With shared 50 the result is false.
        /// </summary>
        internal bool CanAllocateVolumes(
            List<IOpenForBottlingEntityItem> bottles,
            int requiredCocktailVolume,
            int requiredStrongAlcoholVolume,
            Guid productId)
        {
            var uniquePool = bottles.Where(b => b.IsActiveInFront && !b.IsActiveInUtm).ToList();
            var utmPool = bottles.Where(b => !b.IsActiveInFront && b.IsActiveInUtm).ToList();
            var sharedPool = bottles.Where(b => b.IsActiveInFront && b.IsActiveInUtm).ToList();

            // Each bottle's available volume is multiplied by 1000 and truncated to int so it can
            // be compared with the millilitre requirements; 0.7505 becomes 750.
            var uniqueCapacity = uniquePool.Sum(b => (int)(b.GetAvailableVolume() * 1000));
            var utmCapacity = utmPool.Sum(b => (int)(b.GetAvailableVolume() * 1000));
            var sharedCapacity = sharedPool.Sum(b => (int)(b.GetAvailableVolume() * 1000));

            var remainingCocktail = requiredCocktailVolume - uniqueCapacity;
            var remainingStrongAlcohol = requiredStrongAlcoholVolume - utmCapacity;

            // Clamped at zero so that spare dedicated capacity on one side is not subtracted from
            // the other side's shortfall.
            if (remainingCocktail < 0)
            {
                remainingCocktail = 0;
            }

            if (remainingStrongAlcohol < 0)
            {
                remainingStrongAlcohol = 0;
            }

            var totalNeededFromShared = remainingCocktail + remainingStrongAlcohol;
            if (totalNeededFromShared > sharedCapacity)
            {
                deps.Log.Value.Warn($"Product {productId}: Not enough shared volume. " +
                                    $"Required: {totalNeededFromShared}ml, Available: {sharedCapacity}ml");
                return false;
            }

            return true;
        }

        internal List<IOrder> GetRelevantOrders(IOrder currentOrder)
        {
            var existingOrders = StrongAlcoholOrderVolumeCalculator.GetOrdersRequiringVolume(deps.PluginOperations.Value);
            // When an order is given, the instance returned by GetOrdersRequiringVolume is used
            // rather than the one passed in. The list is empty if that order does not currently
            // require volume.
            return currentOrder == null
                ? existingOrders
                : existingOrders.Where(x => x.Id == currentOrder.Id).ToList();
        }

        private (List<IMenuItemProductInfoEntityItem> strongAlcohol, List<IMenuItemProductInfoEntityItem> cocktailLiquor) GetUsedMenuItems()
        {
            var strongAlcoholMenuItems = deps.OpenForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos().WhereUsedInPlugin();
            var cocktailLiquorMenuItems = new List<IMenuItemProductInfoEntityItem>();

            // Cocktail liquor menu items are loaded only when cocktails are configured by tech
            // card; otherwise the list stays empty.
            if (deps.ConfigService.Value.GetConfig().IsCocktailsByTechCard)
            {
                cocktailLiquorMenuItems = deps.OpenForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos().WhereUsedInPlugin();
            }

            return (strongAlcoholMenuItems, cocktailLiquorMenuItems);
        }

        private static void AddVolume(
            Dictionary<Guid, (int cocktail, int strongAlcohol)> volumes,
            Guid rawProductId,
            int volumeMl,
            bool isCocktail)
        {
            // A missing key leaves volume at (0, 0), so a product's totals start from zero on its
            // first addition.
            volumes.TryGetValue(rawProductId, out var volume);
            volumes[rawProductId] = isCocktail
                ? (volume.cocktail + volumeMl, volume.strongAlcohol)
                : (volume.cocktail, volume.strongAlcohol + volumeMl);
        }
    }

    /// <summary>
    /// IsChecked tells whether the check ran to completion, and InsufficientProductNames lists the
    /// distinct names of products whose volume cannot be covered.
    /// </summary>
    public sealed class AlcoholVolumeCheckResult
    {
        public AlcoholVolumeCheckResult(bool isChecked, IEnumerable<string> insufficientProductNames)
        {
            IsChecked = isChecked;
            // A null sequence becomes an empty list, and repeated names are kept once.
            InsufficientProductNames = (insufficientProductNames ?? Enumerable.Empty<string>()).Distinct().ToList();
        }

        public bool IsChecked { get; }

        public IReadOnlyList<string> InsufficientProductNames { get; }

        /// <summary>
        /// Never true for a failed check, because IsChecked is false there.
        /// </summary>
        public bool IsInsufficient => IsChecked && InsufficientProductNames.Any();

        /// <summary>
        /// Single shared instances, reused by every early exit and every failure.
        /// </summary>
        public static AlcoholVolumeCheckResult Sufficient { get; } = new AlcoholVolumeCheckResult(isChecked: true, insufficientProductNames: null);

        public static AlcoholVolumeCheckResult Failed { get; } = new AlcoholVolumeCheckResult(isChecked: false, insufficientProductNames: null);
    }
}
