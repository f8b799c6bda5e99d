/*
 * Builds, for a refund cheque, the negative strong-alcohol product entries to send and the
 * OrderSaleData rows to change. It gathers the sale-data rows of the order and of its storned
 * original, and turns the cheque's allowed sales into millilitres per raw product and menu item.
 * Each amount is capped by what the storned order still keeps as sold, then taken from matching
 * rows in a fixed order. Rows used up entirely are returned with IsUpdate true. Rows used only in
 * part have their volume reduced in place and are returned with IsUpdate false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Devices;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        internal (List<StrongAlcoholProduct> Products, List<(IOrderSaleDataEntityItem Item, bool IsUpdate)> Updates)
            BuildRefundProductsFromOrderSaleData(IOrder order, IReadOnlyList<ChequeSale> chequeTaskSales, bool isCocktailsVolume)
        {
            var strongAlcoholProductsRefund = new List<StrongAlcoholProduct>();
            var orderSaleDataUpdates = new List<(IOrderSaleDataEntityItem Item, bool IsUpdate)>();

            // The sale data of the order itself plus that of the stornated original order.
            var orderSaleData = deps.OrderSaleDataOperations.Value
                .GetOrderSaleData(order.Id)
                .ToList();
            if (order.StornedOrderId != null)
            {
                orderSaleData.AddRange(deps.OrderSaleDataOperations.Value.GetOrderSaleData(order.StornedOrderId.Value));
            }

            // With no sale data at all, both lists come back empty, even if the cheque has sales.
            if (!orderSaleData.Any()) return (strongAlcoholProductsRefund, orderSaleDataUpdates);

            // A menu item may use several raw products, so the write-off is accumulated per raw product and menu item.
            var openForBottlingProducts = isCocktailsVolume
                ? deps.OpenForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos().ToList()
                : deps.OpenForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos().ToList();

            // One entry per raw product used by a sale's menu item, so a menu item made from two
            // raw products gives two entries; a null sale amount counts as zero.
            var funAlcoholSalesItems = new List<(Guid ProductId, Guid MenuItemId, decimal Ml)>();

            // Sales whose transfer type is not allowed add nothing to the write-off.
            foreach (var sale in chequeTaskSales.Where(x => x.TransferType.IsAllowedChequeTransferType()))
            {
                foreach (var product in openForBottlingProducts.Where(m => m.MenuItemId == sale.ProductId))
                {
                    funAlcoholSalesItems.Add((product.RawProductId, product.MenuItemId, sale.Amount.GetValueOrDefault().ToExactMl(product.Volume)));
                }
            }

            // The key pairs the raw product (Item1) with the menu item (Item2); totals of zero or
            // less are dropped, so they never reach the loop below.
            var productsToWriteOff = funAlcoholSalesItems
                .DistributeMl()
                .Where(x => x.Value > 0)
                .ToDictionary(x => (x.Key.Item1, x.Key.Item2), x => x.Value);

            // What the storned order's records hold for its items that this refund leaves stays
            // sold: the order tracker has returned the rest already (a partial return without
            // write-off).
            var stornedOrder = order.StornedOrderId == null ? null : deps.PluginOperations.Value.TryGetOrderById(order.StornedOrderId.Value);
            // Deleted items are ignored; without a storned order this map is empty and no cap is
            // applied below.
            var stornedOrderMl = (stornedOrder?.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted) ?? Enumerable.Empty<IOrderProductItem>())
                .SelectMany(i => openForBottlingProducts.Where(m => m.MenuItemId == i.Product.Id)
                    .Select(m => (m.RawProductId, m.MenuItemId, i.Amount.ToExactMl(m.Volume))))
                .DistributeMl();

            // The most recently opened unit is returned first.
            var exciseStamps = deps.OpenForBottlingDbOperations.Value
                .GetAllOpenForBottlingProducts()
                .Where(y => orderSaleData.Any(z => z.ExciseStamp == y.ExciseStamp))
                .OrderByDescending(y => y.OpeningDate)
                .Select(y => y.ExciseStamp)
                .ToList();

            // Rows already sent to the server go first, then by the open-for-bottling unit, so the result is deterministic.
            orderSaleData = orderSaleData
                .OrderByDescending(y => y.IsSentToServer)
                .ThenBy(y =>
                {
                    // Rows whose excise stamp matches no open-for-bottling unit sort after all the
                    // matched ones.
                    var index = exciseStamps.IndexOf(y.ExciseStamp);
                    return index < 0 ? int.MaxValue : index;
                })
                .ToList();

            foreach (var entry in productsToWriteOff)
            {
                var productId = entry.Key.Item1;
                var menuItemId = entry.Key.Item2;
                var remainingMl = entry.Value;
                var productInfo = openForBottlingProducts.FirstOrDefault(m => m.RawProductId == productId && m.MenuItemId == menuItemId);

                // Only rows of this exact raw product and menu item with a positive volume of the
                // selected kind qualify, kept in the order set above.
                var candidates = orderSaleData
                    .Where(x => x.ProductId == productId
                                && x.MenuItemId == menuItemId
                                && (isCocktailsVolume ? x.CocktailsVolume : x.ClosedVolume) > 0)
                    .ToList();
                var totalCandidateMl = candidates.Sum(x => isCocktailsVolume ? x.CocktailsVolume : x.ClosedVolume);
                if (!candidates.Any())
                {
                    // No write-off for this product/menu item: nothing must be returned.
                    deps.Log.Value.Info($"Refund of order {order.Number}: '{productInfo?.RawProductName}' ({productId}/{menuItemId}, IsUse = {productInfo?.IsUse}) "
                                        + $"has no write-off in OrderSaleData ({(isCocktailsVolume ? "cocktails" : "pure portions")}) — skipped, nothing to return.");
                    continue;
                }

                // Example: the storned order holds 300 ml, 200 ml is requested, and the candidates
                // hold 250 ml; 300 − 200 = 100 ml stays sold, so at most 250 − 100 = 150 ml is
                // returned. If the kept part exceeds the candidates, the cap is 0 and the row loop
                // ends at once.
                if (stornedOrderMl.TryGetValue(entry.Key, out var soldMl))
                    remainingMl = Math.Min(remainingMl, Math.Max(0, totalCandidateMl - (soldMl - entry.Value)));

                deps.Log.Value.Info($"Refund of order {order.Number}: '{productInfo?.RawProductName}' ({productId}/{menuItemId}, IsUse = {productInfo?.IsUse}) "
                                    + $"is returned by OrderSaleData ({(isCocktailsVolume ? "cocktails" : "pure portions")}): {Math.Min(remainingMl, totalCandidateMl)} of {entry.Value} ml requested, {totalCandidateMl} ml written off.");

                foreach (var orderSale in candidates)
                {
                    // Stops as soon as the requested amount is covered, so later rows are left
                    // untouched.
                    if (remainingMl <= 0) break;
                    var orderSaleMl = isCocktailsVolume ? orderSale.CocktailsVolume : orderSale.ClosedVolume;
                    if (orderSaleMl <= 0) continue;
                    // Cocktail rows already sent to the server are only updated, not returned as products.
                    var isMaterializedRow = !isCocktailsVolume || !orderSale.IsSentToServer;

                    // A row that fits completely is used up and refunded at its full volume.
                    if (remainingMl >= orderSaleMl)
                    {
                        orderSaleDataUpdates.Add((orderSale, true));
                        if (isMaterializedRow)
                            strongAlcoholProductsRefund.Add(new StrongAlcoholProduct(productId, menuItemId, orderSale.ExciseStamp, null, -orderSaleMl, 0m));
                        remainingMl -= orderSaleMl;
                    }
                    else
                    {
                        // Example: a 100 ml row with 40 ml still to return keeps 60 ml and yields
                        // a −40 ml refund entry.
                        if (isCocktailsVolume) orderSale.CocktailsVolume = orderSaleMl - remainingMl;
                        else orderSale.ClosedVolume = orderSaleMl - remainingMl;
                        orderSaleDataUpdates.Add((orderSale, false));
                        if (isMaterializedRow)
                            strongAlcoholProductsRefund.Add(new StrongAlcoholProduct(productId, menuItemId, orderSale.ExciseStamp, null, -remainingMl, 0m));
                        remainingMl = 0;
                    }
                }
            }

            // Fallback when no write-off was accumulated: all the active OrderSaleData positions of the order are returned.
            if (!strongAlcoholProductsRefund.Any() && productsToWriteOff.Count == 0)
            {
                // Runs only when no write-off key survived, which also means no refund product was
                // added above; every row with a positive volume of the selected kind is then
                // returned in full.
                foreach (var orderSale in orderSaleData.Where(x => isCocktailsVolume ? x.CocktailsVolume > 0 : x.ClosedVolume > 0))
                {
                    orderSaleDataUpdates.Add((orderSale, true));
                    if (!isCocktailsVolume || !orderSale.IsSentToServer)
                        strongAlcoholProductsRefund.Add(
                            new StrongAlcoholProduct(orderSale.ProductId, orderSale.MenuItemId, orderSale.ExciseStamp, null,
                                isCocktailsVolume ? -orderSale.CocktailsVolume : -orderSale.ClosedVolume, 0m));
                }
            }

            // The updates may hold rows with no matching refund product, namely sent cocktail
            // rows.
            return (strongAlcoholProductsRefund, orderSaleDataUpdates);
        }
    }
}
