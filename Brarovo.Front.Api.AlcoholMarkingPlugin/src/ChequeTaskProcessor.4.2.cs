/*
 * Builds price lines for the strong alcohol or cocktail volumes of an order, using the order's
 * stored strong alcohol data and the cheque task's sales. Stored items whose order items are
 * deleted are dropped, and the rest are grouped by dish and raw product. Each group is matched to
 * a sale by dish id and summed amount. The sale sum is then spread over the group's stamp volumes,
 * giving one StrongAlcoholProduct per stamp volume. The method returns null when nothing of the
 * requested kind or no qualifying sale is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.StrongAlcohol;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Devices;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        private readonly Lazy<ILogAlcoholMarkingPlugin> log;
        private readonly Lazy<IOpenForBottlingDbOperations> openForBottlingDbOperations;
        
        private List<StrongAlcoholProduct> GetStrongAlcoholProducts(ChequeTask chequeTask, IOrder order, bool isCocktails)
        {
            log.Value.Info($"Order id: {order.Id}, number: {order.Number}");
            var orderStrongAlcoholExternalData = order.ReadOrderExternalData<OrderStrongAlcoholInfoJson>();
            // Returns null rather than an empty list, so callers must check for null.
            if (!orderStrongAlcoholExternalData.Items.Any(x => x.ExciseEanVolumeData.Any(y => y.IsCocktailsVolume == isCocktails)))
            {
                return null;
            }

            // Deleted order items that still have stored data are removed from the in-memory list,
            // so their amounts and volumes are left out of the groups.
            var removedItemsFromOrder = order.Items.Where(x => orderStrongAlcoholExternalData.Items.Any(y => y.OrderItemId == x.Id) && x.Deleted).ToList();
            if (removedItemsFromOrder.Any())
            {
                orderStrongAlcoholExternalData.Items.RemoveAll(x => removedItemsFromOrder.Any(y => y.Id == x.OrderItemId));
            }

            // Items are grouped by dish and raw product, with amounts summed and the stamp volumes
            // of the requested kind collected.
            var groupedStrongAlcoholItems = orderStrongAlcoholExternalData.Items.Where(x => x.ExciseEanVolumeData.Any(y => y.IsCocktailsVolume == isCocktails))
                                                                                .GroupBy(x => (x.MenuItemId, x.RawProductId))
                                                                                .Select(x => (menuProductIdKey: x.Key, amount: x.Sum(y => y.Amount), orderItemExciseEanVolumeData: x.SelectMany(y => y.ExciseEanVolumeData.Where(z => z.IsCocktailsVolume == isCocktails)).ToList()))
                                                                                .ToList();
            // Sales paid by prepaid credit card, credit or prepaid certificate are skipped. The
            // remaining sales are grouped by product id, summing amount, sum and price, and taking
            // the name and transfer type from the first sale.
            var chequeSales = chequeTask.Sales.Where(x => x.TransferType != ChequeTransferType.PrepaidCreditCard && x.TransferType != ChequeTransferType.Credit && x.TransferType != ChequeTransferType.PrepaidCertificate)
                                              .GroupBy(x => x.ProductId)
                                              .Select(x => (resultProductId : x.Key, resultAmount: x.Sum(y => y.Amount), resultSum: x.Sum(y => y.Sum), resultName: x.FirstOrDefault()?.Name, resultTransferType: x.FirstOrDefault()?.TransferType, resultPrice : x.Sum(y => y.Price)))
                                              .ToList();
            if (!chequeSales.Any())
            {
                log.Value.Info("No cheque sales with non prepaid types found!");
                return null;
            }

            // The list to read depends on isCocktails, and only records matching a group's dish
            // and raw product are kept. The match below is used only in the log line, through
            // null-conditional access.
            var openForBottlingMenuItemsInfo = (isCocktails ? openForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos().ToList<IMenuItemProductInfoEntityItem>() :
                                                              openForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos().ToList<IMenuItemProductInfoEntityItem>()).Where(i => groupedStrongAlcoholItems.Any(x => i.RawProductId == x.menuProductIdKey.Item2 && i.MenuItemId == x.menuProductIdKey.Item1)).ToList();

            var resultData = new List<StrongAlcoholProduct>();
            // For each dish, this counts how many raw-product groups it has; amounts are not
            // counted. For example, a dish grouped with two raw products gets 2.
            var groupedStrongAlcoholItemsWithGlobalAmount = groupedStrongAlcoholItems.GroupBy(x => x.menuProductIdKey.Item1)
                                                                                     .Select(x => (menuItemId: x.Key, amount: x.Count(y => y.menuProductIdKey.Item1 == x.Key)))
                                                                                     .ToList();
            foreach ((var menuProductIdKey, var amount, List<ExciseEanVolume> orderItemExciseEanVolumeData) in groupedStrongAlcoholItems)
            {
                // A sale matches only when its summed amount equals the group's amount. With no
                // match, the default tuple has null and zero fields.
                var chequeSaleProductInfo = chequeSales.FirstOrDefault(s => s.resultProductId == menuProductIdKey.Item1 && s.resultAmount == amount);
                var openForBottlingMenuItem = openForBottlingMenuItemsInfo.FirstOrDefault(x => x.RawProductId == menuProductIdKey.Item2 && x.MenuItemId == menuProductIdKey.Item1);
                log.Value.Info($"Cheque sale product name: {openForBottlingMenuItem?.RawProductName}, product id: {openForBottlingMenuItem?.Id}, product menu item id:{openForBottlingMenuItem?.MenuItemId}, dish name: {chequeSaleProductInfo.resultName}, dish id: {chequeSaleProductInfo.resultProductId}, sum: {chequeSaleProductInfo.resultSum}, price: {chequeSaleProductInfo.resultPrice}, amount: {chequeSaleProductInfo.resultAmount}");
                // Stops processing the whole order instead of returning a partial list.
                if (orderItemExciseEanVolumeData == null || !orderItemExciseEanVolumeData.Any())
                {
                    throw new OperationCanceledException($"No exciseEanVolume data found! product id: {menuProductIdKey.Item2}, order Id: {order.Id}, order number: {order.Number}");
                }
                // Each stamp's volumes are scaled by 1000 and summed over all stamps, so grouping
                // by stamp does not change the total.
                var totalVolume = orderItemExciseEanVolumeData.GroupBy(x => x.ExciseStamp).Select(x => (exciseStamp: x.Key, productVolume: x.Sum(y => y.Volume * 1000))).ToList().Sum(x => x.productVolume);
                // This gives the sale sum per scaled volume unit. For example, a sum of 900 over
                // volumes 0.5 and 0.25 gives 750 units and 1.2 per unit.
                var productPriceWithoutDiscount = chequeSaleProductInfo.resultSum / totalVolume;
                var eanAmount = groupedStrongAlcoholItemsWithGlobalAmount.Single(x => x.menuItemId == menuProductIdKey.Item1).amount;
                foreach (var exciseEanVolume in orderItemExciseEanVolumeData)
                {
                    // The scaled volume is truncated to an int, so 0.5 becomes 500.
                    var exciseEanVolumeValue = (int)(exciseEanVolume.Volume * 1000);
                    // Continuing the example, 1.2 × 500 = 600 and 1.2 × 250 = 300 when the dish
                    // has one raw product. With two raw products, each price is halved.
                    var productPrice = productPriceWithoutDiscount * exciseEanVolumeValue / eanAmount;
                    var result = new StrongAlcoholProduct(menuProductIdKey.Item2, menuProductIdKey.Item1, exciseEanVolume.ExciseStamp, exciseEanVolume.Ean, exciseEanVolumeValue, productPrice);
                    resultData.Add(result);
                }
            }

            // Holds one entry for each stamp volume in every group, in group order.
            return resultData;
        }
    }
}
