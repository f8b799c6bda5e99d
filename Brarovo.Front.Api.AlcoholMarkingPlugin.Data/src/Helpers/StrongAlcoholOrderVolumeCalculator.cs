using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers
{
    /// <summary>
    /// Расчёт необходимого объёма (мл) по товарным блокам для крепкого алкоголя: объём по выбранной таре (мг/кг) и количество позиций,
    /// списанные мл по объёму уже добавленных в заказ товаров, и вычитание списанного из требуемого объёма.
    /// </summary>
    public static class StrongAlcoholOrderVolumeCalculator
    {
        /// <summary>
        /// Требуемый объём (мл) по каждой паре (тара, блок). Списанные мл не вычитаются.
        /// </summary>
        /// <param name="orderItems">Позиции меню заказа (может быть null — вернётся пустой список).</param>
        /// <param name="rows">Записи продуктового состава меню (RAW_PRODUCT, блоки, объём; может быть null — вернётся пустой список).</param>
        /// <param name="includeDeleted">Включать ли удалённые позиции заказа.</param>
        /// <returns>Список (productId, menuItemId, requiredMl) с ненулевым объёмом.</returns>
        public static List<(Guid productId, Guid menuItemId, int requiredMl)> GetRequiredMl(
            IEnumerable<IOrderProductItem> orderItems,
            IEnumerable<IMenuItemProductInfoEntityItem> rows,
            bool includeDeleted = false)
        {
            var list = new List<(Guid productId, Guid menuItemId, int requiredMl)>();
            if (orderItems == null || rows == null)
                return list;

            // Rows are grouped by menu item and size so each order item finds its composition rows
            // in one lookup. The size is cast to Guid? so the key type matches the one built from
            // an order item, whose size may be null.
            var byNomenclatureSize = rows
                .Where(x => x != null)
                .GroupBy(x => (x.MenuItemId, (Guid?)x.SizeId))
                .ToDictionary(g => g.Key, g => g.ToList());
            if (!byNomenclatureSize.Any())
                return list;

            var volumeContributions = new List<(Guid productId, Guid menuItemId, decimal exactMl)>();
            foreach (var item in orderItems.Where(x => x != null && (includeDeleted || !x.Deleted)))
            {
                // The key has the same shape as the dictionary key. An item with no matching
                // composition row adds nothing.
                var key = (item.Product.Id, item.Size?.Id);
                if (!byNomenclatureSize.TryGetValue(key, out var compositionRows)) continue;
                foreach (var r in compositionRows)
                {
                    // One order item adds one contribution per composition row, so a dish made of
                    // two raw products feeds two pairs.
                    var exactMl = item.Amount.ToExactMl(r.Volume);
                    volumeContributions.Add((r.RawProductId, r.MenuItemId, exactMl));
                }
            }

            // Contributions stay as exact decimals up to here. DistributeMl turns them into whole
            // millilitres per (product, menu item) pair.
            var volumePerPair = volumeContributions.DistributeMl();
            // Distinct keeps first-appearance order, so the result follows the order items. Pairs
            // missing from the distribution or at zero ml are dropped.
            foreach (var pair in volumeContributions.Select(x => (x.productId, x.menuItemId)).Distinct())
            {
                if (!volumePerPair.TryGetValue(pair, out var volumeMl)) continue;
                if (volumeMl <= 0) continue;
                list.Add((pair.productId, pair.menuItemId, volumeMl));
            }
            return list;
        }

        /// <summary>
        /// Списанные с объекта «Открыто для розлива» мл по парам (RAW_PRODUCT, блок меню) по выбранному типу записей (не коктейли / коктейли).
        /// </summary>
        /// <param name="saleData">Записи данных о продаже (OrderSaleData; может быть null — вернётся пустой словарь).</param>
        /// <param name="isCocktails">true — коктейли (CocktailsVolume), false — закрытая тара (ClosedVolume).</param>
        public static Dictionary<(Guid productId, Guid menuItemId), int> GetWrittenOffMl(IEnumerable<IOrderSaleDataEntityItem> saleData, bool isCocktails)
        {
            var map = new Dictionary<(Guid productId, Guid menuItemId), int>();
            if (saleData == null) return map;

            foreach (var sd in saleData.Where(x => x != null))
            {
                // A sale data record keeps cocktail and closed-container volumes apart, and only
                // the selected one is summed. Non-positive values are skipped so they never lower
                // a total.
                var ml = isCocktails ? sd.CocktailsVolume : sd.ClosedVolume;
                if (ml <= 0) continue;
                var key = (sd.ProductId, sd.MenuItemId);
                // A missing key leaves current at 0, so the first record starts the sum.
                map.TryGetValue(key, out var current);
                map[key] = current + ml;
            }
            return map;
        }

        /// <summary>
        /// Требуемый объём (мл) по блокам за вычетом списанного. Если по (тара, блок) списано не по всему требуемому объёму и по (тара+Guid.Empty) остался неизрасходованный объём, он используется для покрытия остатка. Результат по каждой паре (тара, блок) — не меньше нуля.
        /// </summary>
        /// <param name="required">Требуемый объём по блокам (productId, menuItemId, requiredMl).</param>
        /// <param name="writtenOff">Списанный объём по (productId, menuItemId); ключ (productId, Guid.Empty) — неиспользованный и несвязанный объём для резервирования.</param>
        public static List<(Guid productId, Guid menuItemId, int ml)> SubtractWrittenOff(
            IEnumerable<(Guid productId, Guid menuItemId, int requiredMl)> required,
            IReadOnlyDictionary<(Guid productId, Guid menuItemId), int> writtenOff)
        {
            var result = new List<(Guid productId, Guid menuItemId, int ml)>();
            // The unreserved pool for a product is read from writtenOff once, then consumed across
            // that product's blocks in the order of required, so earlier blocks are covered first.
            // Example: with a pool of 100 and blocks short by 60 and 70, the blocks get 60 and 40
            // and end at 0 and 30.
            var unreservedByProduct = new Dictionary<Guid, int>();
            foreach (var r in required ?? Enumerable.Empty<(Guid, Guid, int)>())
            {
                var ml = r.requiredMl;
                if (writtenOff != null && writtenOff.TryGetValue((r.productId, r.menuItemId), out var writtenOffMl))
                    ml -= writtenOffMl;
                // A pair whose menu item is Guid.Empty never draws on the pool, because that key
                // is the pool itself.
                if (ml > 0 && r.menuItemId != Guid.Empty)
                {
                    if (!unreservedByProduct.TryGetValue(r.productId, out var unres))
                        unres = writtenOff != null && writtenOff.TryGetValue((r.productId, Guid.Empty), out var u) ? u : 0;
                    var take = Math.Min(ml, unres);
                    ml -= take;
                    unreservedByProduct[r.productId] = unres - take;
                }
                // A block written off beyond its need yields 0, and its surplus does not pass to
                // other blocks.
                result.Add((r.productId, r.menuItemId, Math.Max(0, ml)));
            }
            return result;
        }

        /// <summary>
        /// Возвращает список заказов, которые должны учитываться при расчете объема:
        /// - новые заказы и несторнирующие заказы с пречеком (New/Bill)
        /// - пиршества (банкеты) без брони или с активной бронью
        /// </summary>
        public static List<IOrder> GetOrdersRequiringVolume(IPluginOperations pluginOperations)
        {
            // && binds tighter than ||. New orders are kept whatever their StornedOrderId is. Bill
            // orders are kept only when they have no StornedOrderId.
            var orders = (pluginOperations?.GetOrders(false, true) ?? new List<IOrder>())
                .Where(x => x != null)
                .Where(x => x.Status == OrderStatus.New || x.Status == OrderStatus.Bill && !x.StornedOrderId.HasValue)
                .ToList();

            // Бронь (резерв) может учитываться только для пиршества (банкета).
            // Если это пиршество, но активной брони нет — считаем заказ завершенным (как обычный).
            orders.RemoveAll(x =>
                x.IsBanquetOrder &&
                x.ReserveId.HasValue &&
                pluginOperations.GetReserveById(x.ReserveId.Value).Status != ReserveStatus.Started);

            return orders;
        }

        /// <summary>
        /// Продукты, которые продаются как продукты: в заказе добавляется товар, чей продукт строки меню уже продаётся как продукт.
        /// Реализовано через расчет требуемого объема по блокам: если по блоку требование > 0, продукт попадает в результат.
        /// </summary>
        public static HashSet<Guid> GetProductIdsSoldAsProduct(IEnumerable<IOrder> orders, IEnumerable<IMenuItemProductInfoEntityItem> rows)
        {
            return GetProductIdsSoldAsProductCore(orders, rows);
        }

        /// <summary>
        /// Продукты, которые продаются как продукты в открытых заказах (обычный заказ и пиршество с бронью, см. <see cref="GetOrdersRequiringVolume"/>).
        /// </summary>
        public static HashSet<Guid> GetProductIdsSoldAsProductInOpenOrders(
            IPluginOperations pluginOperations,
            IEnumerable<IMenuItemProductInfoEntityItem> rows,
            ILogAlcoholMarkingPlugin log)
        {
            try
            {
                var openOrders = GetOrdersRequiringVolume(pluginOperations);
                return GetProductIdsSoldAsProductCore(openOrders, rows);
            }
            catch (Exception ex)
            {
                // Any failure is logged and gives an empty set, so callers see it as no product
                // sold as product.
                log?.Warn($"Could not get products sold as products in open orders: {ex.Message}");
                return new HashSet<Guid>();
            }
        }

        private static HashSet<Guid> GetProductIdsSoldAsProductCore(IEnumerable<IOrder> orders, IEnumerable<IMenuItemProductInfoEntityItem> rows)
        {
            var result = new HashSet<Guid>();
            // Only rows in use that are product rows count. With none, no order is examined.
            var productRows = (rows?.Where(x => x != null && x.IsUse && x.IsProductRow()).ToList() ?? new List<IMenuItemProductInfoEntityItem>());
            if (orders == null || !productRows.Any())
                return result;

            foreach (var order in orders.Where(x => x != null))
            {
                // Each order is computed on its own with deleted items left out. A product is
                // added when any of its blocks needs more than zero ml.
                var required = GetRequiredMl(order.Items?.OfType<IOrderProductItem>(), productRows);
                foreach (var (productId, _, _) in required)
                    result.Add(productId);
            }

            return result;
        }

        /// <summary>
        /// Получение данных о продажах по заказу, включая продажи
        /// о сторнированном заказе.
        /// </summary>
        public static List<IOrderSaleDataEntityItem> GetOrderSaleDataWithStorned(
            IOrderSaleDataDbOperations operations, 
            IOrder order)
        {
            var result = new List<IOrderSaleDataEntityItem>();
            if (operations == null || order == null)
                return result;
            
            result.AddRange(operations.GetOrderSaleData(order.Id) ?? new List<IOrderSaleDataEntityItem>());
            // Sale data of the reversed order is appended, so volume written off against it counts
            // together with this order's own.
            if (order.StornedOrderId.HasValue)
                result.AddRange(operations.GetOrderSaleData(order.StornedOrderId.Value) ?? new List<IOrderSaleDataEntityItem>());
            return result;
        }
    }
}
