/*
 * Builds per-bottle excise records for strong alcohol (or cocktail liquor) sold in an order,
 * pricing each bottle from the cheque. It reads the order's stored strong-alcohol data and drops
 * entries whose order items are deleted. It then groups the entries by menu item and raw product
 * and matches each group to cheque sales by menu item and exact amount. Each matched sale sum is
 * spread across that group's bottles in proportion to their volume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>
        /// Returns null when no stored entry has volume data with the requested cocktail flag, or
        /// when no cheque sale has an allowed transfer type. Otherwise it returns a list, which is
        /// empty if no group matches a sale.
        /// </summary>
        internal List<StrongAlcoholProduct> GetStrongAlcoholProducts(ChequeTask chequeTask, IOrder order, bool isCocktails)
        {
            deps.Log.Value.Info($"Order id: {order.Id}, number: {order.Number}");
            var orderStrongAlcoholExternalData = order.ReadOrderExternalData<OrderStrongAlcoholInfoJson>();
            if (!orderStrongAlcoholExternalData.Items.Any(x => x.ExciseEanVolumeData.Any(y => y.IsCocktailsVolume == isCocktails)))
            {
                return null;
            }

            // Entries for deleted order items are removed from the stored data so they are neither
            // grouped nor priced.
            List<IOrderRootItem> removedItemsFromOrder = order.Items.Where(x => orderStrongAlcoholExternalData.Items.Any(y => y.OrderItemId == x.Id) && x.Deleted).ToList();
            if (removedItemsFromOrder.Any())
            {
                orderStrongAlcoholExternalData.Items.RemoveAll(x => removedItemsFromOrder.Any(y => y.Id == x.OrderItemId));
            }

            // One tuple per (MenuItemId, RawProductId) pair: the summed Amount and all volume
            // entries carrying the requested cocktail flag.
            List<((Guid MenuItemId, Guid RawProductId), decimal, List<ExciseEanVolume>)> groupedStrongAlcoholItems =
                orderStrongAlcoholExternalData.Items
                    .Where(x => x.ExciseEanVolumeData.Any(y => y.IsCocktailsVolume == isCocktails))
                    .GroupBy(x => (MenuItemId: x.MenuItemId, RawProductId: x.RawProductId))
                    .Select(x => (x.Key, x.Sum(y => y.Amount), x.SelectMany(y => y.ExciseEanVolumeData.Where(z => z.IsCocktailsVolume == isCocktails)).ToList()))
                    .ToList();

            // Per cheque ProductId, holds the summed amount, summed sum, first name, first
            // transfer type and summed price.
            List<(Guid, decimal?, decimal?, string, ChequeTransferType?, decimal?)> dictionary = chequeTask.Sales.Where(x => x.TransferType.IsAllowedChequeTransferType())
                .GroupBy(x => x.ProductId)
                .Select(x => (x.Key, x.Sum(y => y.Amount), x.Sum(y => y.Sum), x.FirstOrDefault()?.Name, x.FirstOrDefault()?.TransferType, x.Sum(y => y.Price)))
                .ToList();

            if (dictionary.Any() is false)
            {
                deps.Log.Value.Info("No cheque sales with non prepaid types found! (GetStrongAlcoholProducts)");
                return null;
            }

            // These product infos feed only the log line in the loop below.
            List<IMenuItemProductInfoEntityItem> mapProducts =
                (isCocktails ?
                    deps.OpenForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos().ToList() :
                    deps.OpenForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos().ToList())
                .Where(i => groupedStrongAlcoholItems.Any(x => i.RawProductId == x.Item1.RawProductId && i.MenuItemId == x.Item1.MenuItemId))
                .ToList();


            List<StrongAlcoholProduct> exciseMarkedOrderItems = new List<StrongAlcoholProduct>();
            // For each menu item, counts its distinct raw products, so a dish made from two raw
            // products gets 2 and each bottle's share is halved.
            List<(Guid productId, int memberInGroup)> itemMarkingCount = groupedStrongAlcoholItems.GroupBy(x => x.Item1.MenuItemId).Select(x => (x.Key, groupedStrongAlcoholItems.Count(y => y.Item1.MenuItemId == x.Key))).ToList();
            foreach (((Guid MenuItemId, Guid RawProductId) menuProductIdKey, decimal amount, List<ExciseEanVolume> exciseEanVolumeData) in groupedStrongAlcoholItems)
            {
                // A match needs an equal menu item id and an equal total amount. Without one, the
                // default tuple has an empty Guid, which the check below skips.
                var sales = dictionary.FirstOrDefault(s => s.Item1 == menuProductIdKey.MenuItemId && s.Item2 == amount);
                IMenuItemProductInfoEntityItem mapItem = mapProducts.FirstOrDefault(x => x.RawProductId == menuProductIdKey.RawProductId && x.MenuItemId == menuProductIdKey.MenuItemId);
                deps.Log.Value.Info($"Cheque sale product name: {mapItem?.RawProductName}, product id: {mapItem?.Id}, product menu item id:{mapItem?.MenuItemId}, dish name: {sales.Item4}, dish id: {sales.Item1}, sum: {sales.Item3}, price: {sales.Item6}, amount: {sales.Item2}");

                if (sales.Item1 == Guid.Empty)
                {
                    deps.Log.Value.Info($"Skip strong alcohol external item not found in cheque sales. " +
                                        $"MenuItemId: {menuProductIdKey.MenuItemId}, RawProductId: {menuProductIdKey.RawProductId}, Amount: {amount}.");
                    continue;
                }

                if (exciseEanVolumeData is null || !exciseEanVolumeData.Any())
                {
                    throw new OperationCanceledException($"No exciseEanVolume data found! product id: {menuProductIdKey.RawProductId}, order Id: {order.Id}, order number: {order.Number}");
                }

                // общая сумма объемов
                decimal allEanSum = exciseEanVolumeData.GroupBy(x => x.ExciseStamp).Select(x => (x.Key, x.Sum(y => y.Volume * 1000))).Sum(x => x.Item2);
                // сумма продажи / общая сумма объемов
                decimal? priceForOneBottle = sales.Item3! / allEanSum;
                var set = itemMarkingCount.Single(x => x.productId == menuProductIdKey.MenuItemId).memberInGroup;

                foreach (ExciseEanVolume item in exciseEanVolumeData)
                {
                    // The volume is truncated to whole millilitres. Example: sale sum 1500 with
                    // bottles of 0.5 L and 1.0 L gives a total of 1500 and 1 per millilitre, so
                    // the prices are 500 and 1000, or 250 and 500 when the set is 2.
                    int volume = (int)(item.Volume * 1000);
                    // (сумма продажи / общая сумма объемов) * вместимость бутылки (мл) / количество позиций того же блюда
                    var price = priceForOneBottle * volume / set;
                    StrongAlcoholProduct strongProduct = new StrongAlcoholProduct(menuProductIdKey.RawProductId, menuProductIdKey.MenuItemId, item.ExciseStamp, item.Ean, volume, price);
                    exciseMarkedOrderItems.Add(strongProduct);
                }
            }

            return exciseMarkedOrderItems;
        }
    }
}
