/*
 * Checks whether opened bottles hold enough alcohol for open orders. Required volumes are summed
 * in millilitres per raw product from order lines that match configured menu item and size
 * records, split into a cocktail part and a strong-alcohol part. Usable bottles are grouped by
 * product and split by whether they are active in front, in UTM or in both. Front-only bottles
 * cover the cocktail part, UTM-only bottles cover the strong part, and shared bottles cover
 * whatever is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers
{
    public class AlcoholVolumeChecker
    {
        /// <summary>
        /// Each service is resolved from the container on first Value access and then reused for
        /// the life of this instance.
        /// </summary>
        private readonly Lazy<IConfigService> configService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
        private readonly Lazy<IOpenForBottlingDbOperations> openForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
        private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

        /// <summary>
        /// Проверяет, достаточно ли алкогольных напитков в открытых (вскрытых) бутылках для выполнения устанавливаемого заказа
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <returns>True, если достаточно, в противном случае - False</returns>
        public bool HasSufficientAlcoholVolume(IOrder order)
        {
            // Any exception in the check is logged and reported as false, so a failed lookup
            // counts as insufficient volume.
            try
            {
                var requiredVolumesByProductId = GetRequiredAlcoholVolumesFromOrders(order);
                // Only lines of the given order are counted. When nothing is required, for example
                // because the order has no mapped alcohol lines or is not in New or Bill status,
                // the check passes without reading bottles.
                if (!requiredVolumesByProductId.Any()) return true;

                // Keeps bottles active in front or UTM that still have volume after cocktails and
                // closed orders are subtracted.
                var bottles = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                    .Where(x => (x.IsActiveInFront || x.IsActiveInUtm) && x.ContainsAvailableVolume()).ToList();

                // Something is required but no bottle has volume left, so the order cannot be met.
                if (!bottles.Any()) return false;

                var bottlesByProductId = bottles
                    .GroupBy(x => x.ProductId)
                    .ToDictionary(g => g.Key, g => g.ToList());

                // Products are checked one at a time and the first shortfall ends the check. A
                // bottle only counts toward its own ProductId.
                foreach (var requiredVolumes in requiredVolumesByProductId)
                {
                    var productId = requiredVolumes.Key;
                    var requiredVolume = requiredVolumes.Value.Required;
                    var requiredStrongAlcoholVolume = requiredVolumes.Value.StrongAlcohol;

                    // A required product with no usable bottle fails at once.
                    if (!bottlesByProductId.ContainsKey(productId))
                    {
                        log.Value.Warn(
                            $"Insufficient alcohol volume for product ({productId}): no bottles available");
                        return false;
                    }

                    var availableBottles = bottlesByProductId[productId];
                    if (!CanAllocateVolumes(availableBottles, requiredVolume, requiredStrongAlcoholVolume, productId))
                    {
                        log.Value.Warn(
                            $"Insufficient alcohol volume for product ({productId}): cannot allocate required volumes across bottles");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                log.Value.Error("Error while checking alcohol volumes: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Получает общей требуемый объем алкоголя (в миллилитрах) для напитка по идентификатору продукта из всех активных заказов
        /// </summary>
        /// <param name="productId">Идентификатор продукта</param>
        /// <returns>Объем алкоголя в миллилитрах</returns>
        public int GetRequiredVolumeByProductId(Guid productId)
        {
            // Called without an order, so it totals every New or Bill order that survives the
            // banquet filter.
            var requiredVolumes = GetRequiredAlcoholVolumesFromOrders();
            if (!requiredVolumes.ContainsKey(productId)) return 0;

            var (req, strong) = requiredVolumes[productId];
            // The cocktail and strong parts are added, e.g. (150, 40) gives 190 ml.
            return req + strong;
        }

        /// <summary>
        /// Проверяет, может ли быть распределен требуемый объем алкоголя, между всеми доступными бутылками. При распределении учитываются интегрированные бутылки, которые могут тратиться на требуемые объемы в зависимости от вида напитка
        /// </summary>
        /// <returns>True, если объем можно распределить, в противном случае - False</returns>
        private bool CanAllocateVolumes(List<IOpenForBottlingEntityItem> bottles, int requiredCocktailVolume, int requiredStrongAlcoholVolume, Guid productId)
        {
            // The three groups do not overlap. Bottles active in neither place were already
            // removed by the caller.
            var frontOnlyBottles = bottles.Where(b => b.IsActiveInFront && !b.IsActiveInUtm).ToList();
            var utmOnlyBottles = bottles.Where(b => !b.IsActiveInFront && b.IsActiveInUtm).ToList();
            var bothBottles = bottles.Where(b => b.IsActiveInFront && b.IsActiveInUtm).ToList();

            // Each bottle's available volume is multiplied by 1000 and truncated to int before
            // summing, e.g. 0.2505 gives 250. This puts it in the same millilitre units as the
            // required volumes.
            int availableFromFrontOnly = frontOnlyBottles.Sum(b => (int)(b.GetAvailableVolume() * 1000));
            int availableFromUtmOnly = utmOnlyBottles.Sum(b => (int)(b.GetAvailableVolume() * 1000));
            int availableFromBoth = bothBottles.Sum(b => (int)(b.GetAvailableVolume() * 1000));

            // Dedicated bottles are spent first: front-only bottles on the cocktail part and
            // UTM-only bottles on the strong part. A surplus in one group never covers the other
            // part.
            var remainingCocktailVolume = requiredCocktailVolume - availableFromFrontOnly;
            var remainingStrongVolume = requiredStrongAlcoholVolume - availableFromUtmOnly;

            // A dedicated surplus leaves zero remaining rather than a negative amount that would
            // offset the other part.
            if (remainingCocktailVolume < 0) remainingCocktailVolume = 0;
            if (remainingStrongVolume < 0) remainingStrongVolume = 0;

            var totalRemainingRequired = remainingCocktailVolume + remainingStrongVolume;

            // Example: cocktail 300, strong 200, front-only 250, UTM-only 500 and shared 40 leave
            // 50 and 0 remaining. Since 50 > 40 the check fails, while shared 50 would pass.
            if (totalRemainingRequired > availableFromBoth)
            {
                log.Value.Warn($"Product {productId}: Not enough shared volume. Required: {totalRemainingRequired}ml, Available: {availableFromBoth}ml");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Расчитывает объем алкоголя необходимый для размещенных в системе заказов
        /// </summary>
        /// <param name="currentOrder">Заказ, для которого выполняется расчёт. Если не задан, учитываются все открытые заказы.</param>
        /// <returns>Коллекция, ключом которой является Id продукта напитка (или куска алкоголя), значением - кортеж из двух int: первый - объем алкоголя в миллилитрах, который должен попасть в коктейль, второй - объем крепкого алкоголя в миллилитрах.</returns>
        private Dictionary<Guid, (int Required, int StrongAlcohol)> GetRequiredAlcoholVolumesFromOrders(
            IOrder currentOrder = null)
        {
            var hashProductVolume = new Dictionary<Guid, (int Required, int StrongAlcohol)>();

            var orders = PluginContext.Operations
                .GetOrders(false, true).Where(x => x.Status == OrderStatus.Bill || x.Status == OrderStatus.New)
                .ToList();

            // Banquet orders with a reserve are dropped unless that reserve has started, at the
            // cost of one reserve lookup each. Banquet orders without a reserve id stay.
            orders.RemoveAll(x => x.IsBanquetOrder &&
                                  x.ReserveId.HasValue &&
                                  PluginContext.Operations.GetReserveById(x.ReserveId.Value).Status !=
                                  ReserveStatus.Started);
            // With a current order, only its entry in this filtered list is used, so an order
            // outside these statuses contributes nothing.
            var filteredOrders = currentOrder == null ? orders : orders.Where(x => x.Id == currentOrder.Id).ToList();

            if (!filteredOrders.Any())
            {
                return hashProductVolume;
            }

            // Strong-alcohol mappings are always loaded. Cocktail liquor mappings are loaded only
            // when the config enables cocktails by tech card.
            var strongAlcoholMenuItems = openForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos().ToList();
            var cocktailMenuItems = new List<IMenuItemProductInfoEntityItem>();
            if (configService.Value.GetConfig().IsCocktailsByTechCard)
            {
                cocktailMenuItems = openForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos().ToList();
            }

            // With no mappings of either kind, an empty result is logged at info level and
            // returned.
            if (!strongAlcoholMenuItems.Any() && !cocktailMenuItems.Any())
            {
                log.Value.Info("No alcohol menu items configured.");
                return hashProductVolume;
            }

            foreach (var order in filteredOrders)
            {
                // Strong items add to the StrongAlcohol part and cocktail items to the Required
                // part, accumulating in the same dictionary across all orders.
                ProcessMenuItems(order, strongAlcoholMenuItems, hashProductVolume, false);

                if (cocktailMenuItems.Any())
                {
                    ProcessMenuItems(order, cocktailMenuItems, hashProductVolume, true);
                }
            }

            return hashProductVolume;
        }

        private void ProcessMenuItems(IOrder order, List<IMenuItemProductInfoEntityItem> menuItems,
            Dictionary<Guid, (int Required, int StrongAlcohol)> requiredVolumes, bool isCocktail)
        {
            // A line matches when it is not deleted and some record has the same menu item id and
            // size id. A line with no size compares its size id as null.
            var orderItems = order.Items.OfType<IOrderProductItem>()
                .Where(x =>
                    !x.Deleted &&
                    menuItems.Any(y => y.MenuItemId == x.Product.Id && y.SizeId == x.Size?.Id)
                ).ToList();

            if (!orderItems.Any())
            {
                return;
            }

            foreach (var orderItem in orderItems)
            {
                var productInfos = menuItems
                    .Where(m => m.MenuItemId == orderItem.Product.Id && m.SizeId == orderItem.Size?.Id)
                    .ToList();

                if (!productInfos.Any())
                {
                    continue;
                }

                // One menu item may map to several raw products, and each gets its own share.
                foreach (var productInfo in productInfos)
                {
                    // The portion volume is truncated to whole millilitres, multiplied by Amount
                    // and truncated again. For example, Amount 1.5 and Volume 0.0333 give 33 per
                    // portion and 49 ml.
                    var requiredVolumeForMenuItem =
                        (int)(orderItem.Amount * (int)(productInfo.Volume * 1000));

                    var productId = productInfo.RawProductId;
                    // The first time a raw product is seen, it is given a zero pair so later lines
                    // can add to it.
                    if (!requiredVolumes.ContainsKey(productId))
                        requiredVolumes[productId] = (0, 0);

                    var current = requiredVolumes[productId];
                    if (isCocktail)
                    {
                        requiredVolumes[productId] = (current.Required + requiredVolumeForMenuItem, current.StrongAlcohol);
                    }
                    else
                    {
                        requiredVolumes[productId] = (current.Required, current.StrongAlcohol + requiredVolumeForMenuItem);
                    }
                }
            }
        }
    }
}
