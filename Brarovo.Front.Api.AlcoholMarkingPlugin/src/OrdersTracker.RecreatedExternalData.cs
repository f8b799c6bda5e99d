/*
 * Rebuilds and adjusts the order external data that links order items to alcohol marking records.
 * The strong-alcohol path first reads the order's stored sale records and sorts them. It then
 * works through each order product item, or through each liquor of a cocktail when cocktails go by
 * tech card, and draws volume from those records. One growing result object and one current-record
 * reference are passed through every call, and used-up records are removed from the shared list so
 * later items skip them. Other helpers drop marking entries for products no longer in the order,
 * write strong-alcohol data back with retries, and move sale records to another order id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.StrongAlcohol;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public partial class OrdersTracker : IDisposable
    {

        /// <summary>
        /// Returns a trimmed clone, or null when every entry still has a live product. Because
        /// &amp;&amp; binds tighter than ||, an entry is kept if a non-deleted product item has its
        /// product id, or if any product item has a non-deleted modifier with that id.
        /// </summary>
        internal OrderCommonMarkInfoJson CreateOrderCommonMarkInfoJsonWithoutDeleted(
            OrderCommonMarkInfoJson orderBeerExternalData, IOrder order)
        {
            // The loop reads the source items and removes entries from the clone, and the final
            // count comparison relies on the two being separate objects.
            var result = (OrderCommonMarkInfoJson)orderBeerExternalData.Clone();
            foreach (var externalDataItem in orderBeerExternalData.Items)
            {
                if (order.Items.OfType<IOrderProductItem>().Any(orderProductItem =>
                        !orderProductItem.Deleted && orderProductItem.Product.Id == externalDataItem.ProductId
                        || orderProductItem.AssignedModifiers.Any(orderModifierItem =>
                            !orderModifierItem.Deleted && orderModifierItem.Product.Id == externalDataItem.ProductId)))
                    continue;
                result.Items.Remove(externalDataItem);
            }

            // Equal counts mean nothing was removed, and null tells the caller there is nothing to
            // rewrite.
            return result.Items.Count == orderBeerExternalData.Items.Count ? null : result;
        }

        private (bool isRestored, OrderStrongAlcoholInfoJson) RecreatedStrongAlcoholExternalData(
            IOrder order,
            List<IMenuItemProductInfoEntityItem> products,
            List<IOrderProductItem> orderProductItems,
            Config config,
            IList<IOpenForBottlingEntityItem> openForBottlingProducts)
        {
            var orderSaleData = GetOrderSaleData(order.Id);
            // The false flag separates an order with no sale records from one whose rebuilt data
            // happens to be empty.
            if (orderSaleData == null || !orderSaleData.Any()) return (false, new OrderStrongAlcoholInfoJson());

            // Collects the stamps of opened bottles that appear in this order's sales, sorted from
            // earliest opening date, so older bottles are used first.
            var exciseStamps = openForBottlingProducts
                .Where(y => orderSaleData
                    .Any(z => z.ExciseStamp == y.ExciseStamp))
                .OrderBy(y => y.OpeningDate)
                .Select(y => y.ExciseStamp)
                .ToList();

            // Records already sent to the server come first. Within each group they follow the
            // bottle opening order. IndexOf returns -1 for a stamp with no opened bottle, so such
            // records sort ahead of the rest.
            orderSaleData = orderSaleData
                .OrderByDescending(y => y.IsSentToServer)
                .ThenBy(y => exciseStamps.IndexOf(y.ExciseStamp))
                .ToList();

            var latestOrderStrongAlcoholInfoJson = new OrderStrongAlcoholInfoJson();
            // Shared by ref across all items so that volume left in a partly used record carries
            // over to the next item.
            IOrderSaleDataEntityItem tempSaleEntity = null;
            // Stamps already in the order's stored data, grouped by product, amount and menu item;
            // later used only to push those stamps to the back.
            var groupedStrongAlcoholData = order.ReadOrderExternalData<OrderStrongAlcoholInfoJson>().Items
                .GroupBy(x => (x.RawProductId, x.Amount, x.MenuItemId))
                .Select(x => (x.Key, x.SelectMany(y => y.ExciseEanVolumeData)))
                .ToList();

            //если это заказ записанный ранее на сервер, 
            //то только там заполнены данные по сиду в эан
            //а заполняется во вьюхе при обираниях позиций
            //т е пытаемся взять данные из вьюхи, но если это уже отправленный на сервер заказ, то всегда будет пусто
            //если одна позиция пола из разных остатков алкоголя
            foreach (var orderProductItem in orderProductItems)
            {
                var nomenclatureStrongAlcohol = GetNomenclatureStrongAlcoholOrDefault(orderProductItem, products);

                if (nomenclatureStrongAlcohol == null && config.IsCocktailsByTechCard)
                {
                    // Cocktail items have no direct strong-alcohol nomenclature, so each liquor in
                    // the tech card is matched on its own against active opened bottles.
                    var nomenclatures = GetNomenclaturesCocktailLiquor(orderProductItem, products);
                    foreach (var nomenclature in nomenclatures)
                    {
                        latestOrderStrongAlcoholInfoJson = GetTemporaryRecreatedStrongAlcoholExternalData(
                            nomenclature,
                            orderProductItem,
                            ref tempSaleEntity,
                            latestOrderStrongAlcoholInfoJson,
                            orderSaleData,
                            groupedStrongAlcoholData,
                            openForBottlingProducts,
                            isCocktailsVolume: true);
                    }

                    continue;
                }
                
                latestOrderStrongAlcoholInfoJson = GetTemporaryRecreatedStrongAlcoholExternalData(
                    nomenclatureStrongAlcohol,
                    orderProductItem,
                    ref tempSaleEntity,
                    latestOrderStrongAlcoholInfoJson,
                    orderSaleData,
                    groupedStrongAlcoholData,
                    openForBottlingProducts,
                    isCocktailsVolume: false);
            }

            return (true, latestOrderStrongAlcoholInfoJson);
        }

        internal IList<IOrderSaleDataEntityItem> GetOrderSaleData(Guid orderId)
        {
            // Both live orders and past orders are looked up by their order id; any other object
            // yields null, which the caller treats as no data.
            var returnOrder = GetReturnOrderObject(orderId);
            return returnOrder switch
            {
                IOrder order => deps.OrderSaleDataDbOperations.Value.GetOrderSaleData(order.Id),
                PastOrder pastOrder => deps.OrderSaleDataDbOperations.Value.GetOrderSaleData(pastOrder.OrderId),
                _ => null
            };
        }

        private OrderStrongAlcoholInfoJson GetTemporaryRecreatedStrongAlcoholExternalData(
            IMenuItemProductInfoEntityItem nomenclatureStrongAlcohol,
            IOrderProductItem orderProductItem,
            ref IOrderSaleDataEntityItem tempSaleEntity,
            OrderStrongAlcoholInfoJson tempStrongAlcoholExternalData,
            IList<IOrderSaleDataEntityItem> orderSaleData,
            IEnumerable<(
                (Guid RawProductId, decimal Amount, Guid MenuItemId) Key,
                IEnumerable<ExciseEanVolume> Values)> groupedStrongAlcoholData,
            IList<IOpenForBottlingEntityItem> openForBottlingProducts,
            bool isCocktailsVolume)
        {
            //если сброс, то не из чего заполнять
            if (nomenclatureStrongAlcohol == null) return tempStrongAlcoholExternalData;

            // Total volume this item needs, for example 2 portions × 0.05 = 0.1.
            var calculatedVolumes = orderProductItem.Amount * nomenclatureStrongAlcohol.Volume;

            // For cocktails only records whose stamp has an active opened bottle qualify. The
            // OrderBy puts stamps not yet in stored data first (false sorts before true), and its
            // stable sort keeps the earlier sent-first and bottle order.
            var entities = orderSaleData
                .Where(x => x.MenuItemId == nomenclatureStrongAlcohol.MenuItemId
                            && x.ProductId == nomenclatureStrongAlcohol.RawProductId
                            && (!isCocktailsVolume 
                                || openForBottlingProducts.Any(y => y.ExciseStamp == x.ExciseStamp && y.IsActiveInFront))
                )
                .OrderBy(x => groupedStrongAlcoholData
                    .Any(y => y.Values
                        .Any(z => z.ExciseStamp == x.ExciseStamp)
                    ))
                .ToList();

            var exciseEanVolumeData = new List<ExciseEanVolume>();
            foreach (var entity in entities)
            {
                // When the record matches the one kept from a previous call, the kept object is
                // reused because it carries the already reduced remaining volume.
                if (tempSaleEntity == null || !tempSaleEntity.IsEqual(entity))
                {
                    tempSaleEntity = entity;
                }

                var isEntityCocktailsVolume = tempSaleEntity.CocktailsVolume > 0;
                // Cocktail volume wins when it is above zero; the stored integer is divided by
                // 1000 to match the unit of the nomenclature volume.
                var volume = (Decimal)(isEntityCocktailsVolume
                                  ? tempSaleEntity.CocktailsVolume
                                  : tempSaleEntity.ClosedVolume) / 1000;

                //если закрытый объем 0 - то позиция была в ночной бутылке и ее надо не учитывать
                if (volume == decimal.Zero) continue;

                // The record cannot cover the rest, so it is taken whole and removed from the
                // shared list. For example, a need of 0.1 against a record of 60 takes 0.06 and
                // leaves 0.04 for the next record.
                if (calculatedVolumes > volume)
                {
                    exciseEanVolumeData.Add(new ExciseEanVolume(tempSaleEntity.ExciseStamp, null, volume,
                        isEntityCocktailsVolume));
                    calculatedVolumes -= volume;
                    orderSaleData.Remove(entity);
                    continue;
                }

                // The record covers what is left. Its volume is reduced, so a record of 500
                // serving 0.04 drops to 460, and the loop stops. If the records run out first,
                // only the volume found so far is recorded.
                exciseEanVolumeData.Add(
                    new ExciseEanVolume(tempSaleEntity.ExciseStamp, null, calculatedVolumes, isEntityCocktailsVolume));
                if (isEntityCocktailsVolume)
                {
                    tempSaleEntity.CocktailsVolume -= (int)(calculatedVolumes * 1000);
                }
                else
                {
                    tempSaleEntity.ClosedVolume -= (int)(calculatedVolumes * 1000);
                }

                break;
            }

            // No usable record means the item gets no entry at all.
            if (!exciseEanVolumeData.Any()) return tempStrongAlcoholExternalData;

            var orderItemStrongAlcoholInfoJson = new OrderItemStrongAlcoholInfoJson(
                orderProductItem.Id,
                nomenclatureStrongAlcohol.RawProductId,
                nomenclatureStrongAlcohol.MenuItemId,
                exciseEanVolumeData,
                nomenclatureStrongAlcohol.SizeId,
                orderProductItem.Amount);
            //если у позиций совпадают все параметры, то их не будут добавлять
            if (!tempStrongAlcoholExternalData.Items
                .Any(x => x.MenuItemId == nomenclatureStrongAlcohol.MenuItemId
                          && x.OrderItemId == orderProductItem.Id
                          && x.RawProductId == nomenclatureStrongAlcohol.RawProductId
                          && x.Amount == orderProductItem.Amount
                          && x.SizeId == nomenclatureStrongAlcohol.SizeId
                          && x.ExciseEanVolumeData.Any(y => exciseEanVolumeData.Any(
                              z => z.ExciseStamp == y.ExciseStamp
                                   && z.IsCocktailsVolume == y.IsCocktailsVolume
                                   && z.Ean == y.Ean
                                   && z.Volume == y.Volume)))
            )
            {
                tempStrongAlcoholExternalData.Items.Add(orderItemStrongAlcoholInfoJson);
            }

            return tempStrongAlcoholExternalData;
        }

        private void UpdateStrongAlcoholOrderExternalData(IOrder order,
            OrderStrongAlcoholInfoJson orderStrongAlcoholExternalData, IOperationService os)
        {
            // Each retry fetches the order again and opens a new edit session, so a conflicting
            // change is retried against fresh state.
            RetryHelper.ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
            {
                var editSession = deps.PluginOperations.Value.CreateEditSession();
                var orderToWrite = deps.PluginOperations.Value.GetOrderById(order.Id);
                orderToWrite.AddOrderExternalData(orderStrongAlcoholExternalData, editSession);
                // Submitting only on changes avoids an empty commit when the data is already
                // stored.
                if (editSession.HasChanges)
                {
                    os.SubmitChanges(editSession, os.GetCredentials());
                }
            });
        }

        internal void SetOrderSaleDataOrderId(Guid sourceOrderId, Guid destinationOrderId)
        {
            // Moves the sale records by deleting them and inserting copies that differ only in the
            // order id.
            var strongAlcoholSales = deps.OrderSaleDataDbOperations.Value.GetOrderSaleData(sourceOrderId);
            // An order without sale records leaves the store untouched and writes no log line.
            if (!strongAlcoholSales.Any()) return;
            deps.Log.Value.Info($"Changing in OrderSaleData source order id: {sourceOrderId} to order id: {destinationOrderId}");
            deps.OrderSaleDataDbOperations.Value.RemoveOrderSaleData(
                strongAlcoholSales.Select(x => x.Id).ToList());
            deps.OrderSaleDataDbOperations.Value.AddOrderSaleData(
                strongAlcoholSales
                    .Select(x => new OrderSaleDataEntityItem(
                        x.ProductId,
                        x.MenuItemId,
                        destinationOrderId,
                        x.ExciseStamp,
                        x.ChequeDate,
                        x.ClosedVolume,
                        x.CocktailsVolume,
                        x.IsSentToServer,
                        x.CashRegisterId)).ToList());
        }
    }
}
