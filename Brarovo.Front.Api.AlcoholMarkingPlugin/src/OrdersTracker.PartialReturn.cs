/*
 * Returns strong-alcohol volumes when order items are removed with a removal type whose write-off
 * type is None, both for a cancelled order as a whole and for a partial removal from an open or
 * past order. Both paths narrow the saved order sale data rows to the affected menu items. They
 * then pass those rows to ClosedOrderReturnProcessor.ReturnClosedOrderVolumes and, when the config
 * enables cocktails by tech card, to ReturnCocktailVolumes. The partial path also checks the
 * removal type, resolves the order through GetReturnOrderObject, sorts the rows and lets
 * BuildPartialReturnOrderSaleData pick what to return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public partial class OrdersTracker : IDisposable
    {
        /// <summary>
        /// Оформление возврата отменённого заказа по позициям, удалённым без списания
        /// </summary>
        private void ProceedReturn(
            Brarovo.Front.Api.Data.Orders.IOrder order,
            IReadOnlyCollection<Brarovo.Front.Api.Data.Orders.IOrderProductItem> itemsWithRemovalTypes,
            IList<IOrderSaleDataEntityItem> orderSaleData,
            Core.LocalConfigs.Config config)
        {
            // если есть позиции, удалённые без списания
            if (itemsWithRemovalTypes != null)
            {
                // Items still in the order whose deletion method has a write-off type of None;
                // items with no deletion method or removal type drop out through the
                // null-conditional access.
                var orderItems = order.Items.OfType<Brarovo.Front.Api.Data.Orders.IOrderProductItem>()
                    .Where(x => x.DeletionMethod?.RemovalType?.WriteoffType == Brarovo.Front.Api.Data.Orders.WriteoffType.None)
                    .ToList();

                //если нет ни в открытом, ни в закрытом заказе
                if (!orderItems.Any() && !itemsWithRemovalTypes.Any())
                {
                    // Nothing was removed without write-off in either source, so no volumes are
                    // returned.
                    return;
                }

                // Items from the order itself take precedence, and the passed collection is used
                // only when the order has none. Matching compares the product id with the row's
                // MenuItemId, so every row of a matched menu item is kept regardless of size.
                if (orderItems.Any())
                {
                    orderSaleData = orderSaleData.Where(y => orderItems.Any(z => z.Product.Id == y.MenuItemId)).ToList();
                }
                else if (itemsWithRemovalTypes.Any())
                {
                    orderSaleData = orderSaleData.Where(y => itemsWithRemovalTypes.Any(z => z.Product.Id == y.MenuItemId)).ToList();
                }

            }

            // When itemsWithRemovalTypes is null, the filtering above is skipped and the whole
            // orderSaleData is returned.
            ClosedOrderReturnProcessor.ReturnClosedOrderVolumes(orderSaleData, order.Id, order.Number, deps.PluginOperations.Value,
                deps.StrongAlcoholOperations.Value, deps.OrderSaleDataDbOperations.Value,
                deps.OpenForBottlingDbOperations.Value, deps.Log.Value);

            if (config.IsCocktailsByTechCard)
            {
                ReturnCocktailVolumes(orderSaleData, order.Id);
            }
            else
            {
                deps.Log.Value.Info("Cocktails by tech card is off!");
            }
        }
        
        
        /// <summary>
        /// Оформление частичного возврата крепкого алкоголя
        /// </summary>
        private void PartialOrderItemsRemovalTypeSelected((Guid, IReadOnlyCollection<(Guid, decimal)>, Guid) x)
        {
            try
            {
                // As used below, x.Item1 is the order id, x.Item2 pairs order item ids with
                // quantities, and x.Item3 is the selected removal type id.
                deps.Log.Value.Info($"Started {nameof(PartialOrderItemsRemovalTypeSelected)} with order Id {x.Item1}");
                
                // A class-wide flag; when it is off the method exits without logging.
                if (!isAllowedPartialReturn)
                {
                    return;
                }
                var config = deps.ConfigService.Value.GetConfig();
                if (!config.IsUseStrongAlcohol)
                {
                    deps.Log.Value.Info("Strong alcohol sale is off!");
                    return;
                }
                
                
                
                // Only a removal type that is found and has no write-off triggers a return; an
                // unknown id or any write-off type exits with no changes.
                var removalType = deps.PluginOperations.Value.TryGetRemovalTypeById(x.Item3);
                if (removalType == null || removalType.WriteoffType != WriteoffType.None)
                {
                    return;
                }
                

                var orderObj = GetReturnOrderObject(x.Item1);
                
                if (orderObj == null || !x.Item2.Any())
                {
                    return;
                }
                
                // These keep their defaults until a matching order-type branch assigns them.
                var orderId = Guid.Empty;

                var orderNumber = 0;
               
                List<IOrderSaleDataEntityItem> orderSaleData = null;
                List<(IProduct, Guid?, decimal)> orderProductsToReturn = new List<(IProduct, Guid?, decimal)>();
                // Candidate menu item product infos for strong alcohol. Cocktail liquor
                // ingredients are added when cocktails by tech card is on, so items of both kinds
                // can match below.
                var menuItems =
                    deps.OpenForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos().ToList();
               
              
                if (config.IsCocktailsByTechCard)
                {
                    var cocktailIngredientsProducts =
                        deps.OpenForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos().ToList();
                    menuItems.AddRange(cocktailIngredientsProducts);
                }


                switch (orderObj)
                {
                    case Brarovo.Front.Api.Data.Orders.IOrder typedOrder:
                    {
                        // Keeps the product items listed in x.Item2 that map to a menu item
                        // product info, and sums all quantities given for the same item id:
                        // entries (A, 1) and (A, 0.5) give 1.5 for item A. The size is read by
                        // casting the item to IOrderCookingItem.
                        orderProductsToReturn = typedOrder.Items.OfType<Brarovo.Front.Api.Data.Orders.IOrderProductItem>()
                            .Where(y => x.Item2.Any(z => z.Item1 == y.Id) &&
                                        y.IsMenuItemProductInfo(y.Product.Id, ((Brarovo.Front.Api.Data.Orders.IOrderCookingItem)y).Size?.Id))
                            .Select(y => (y.Product, ((Brarovo.Front.Api.Data.Orders.IOrderCookingItem)y).Size?.Id,
                                x.Item2.Where(z => z.Item1 == y.Id).Sum(z => z.Item2))).ToList();

                        if (!orderProductsToReturn.Any())
                        {
                            return;
                        }

                        orderId = typedOrder.Id;
                        orderNumber = typedOrder.Number;

                        // A deferred query: menu item infos whose menu item and size match a
                        // product being returned. It is evaluated inside the sale data filter
                        // below.
                        var orderMenuItems = menuItems.Where(y =>
                            orderProductsToReturn.Any(z =>
                                z.Item1.Id == y.MenuItemId && z.Item2 == y.SizeId));

                        var orderSaleDataSaved =
                            deps.OrderSaleDataDbOperations.Value.GetOrderSaleData(typedOrder.Id);

                        // Keeps saved sale rows whose raw product and menu item pair with one of
                        // those infos.
                        orderSaleData = orderSaleDataSaved
                            .Where(y => orderMenuItems.Any(z =>
                                z.RawProductId == y.ProductId && z.MenuItemId == y.MenuItemId)).ToList();

                        break;
                    }
                    case Brarovo.Front.Api.Data.Orders.PastOrder typedPastOrder:
                    {
                        // Past order items are matched against menuItems directly by menu item id
                        // and size id, and quantities are summed per item id as above.
                        orderProductsToReturn = typedPastOrder.Items
                            .Where(y => x.Item2.Any(z => z.Item1 == y.Id) &&
                                        menuItems.Any(z => z.MenuItemId == y.Product.Id && z.SizeId == y.ProductSize?.Id))
                            .Select(y => (y.Product, y.ProductSize?.Id,
                                x.Item2.Where(z => z.Item1 == y.Id).Sum(z => z.Item2))).ToList();

                        if (!orderProductsToReturn.Any())
                        {
                            return;
                        }

                        // A past order with source order info is handled under the source order's
                        // id and number, so the sale data saved for that order is the data that is
                        // loaded.
                        if (typedPastOrder.SourceOrderInfo != null)
                        {
                            orderId = typedPastOrder.SourceOrderInfo.OrderId;
                            orderNumber = typedPastOrder.SourceOrderInfo.OrderNum;
                        }
                        else
                        {
                            orderId = typedPastOrder.OrderId;
                            orderNumber = typedPastOrder.Number;
                        }
                        
                        var orderMenuItems = menuItems.Where(y =>
                            orderProductsToReturn.Any(z =>
                                z.Item1.Id == y.MenuItemId && z.Item2 == y.SizeId));

                        var orderSaleDataSaved = deps.OrderSaleDataDbOperations.Value.GetOrderSaleData(orderId);

                        orderSaleData = orderSaleDataSaved
                            .Where(y => orderMenuItems.Any(z =>
                                z.RawProductId == y.ProductId && z.MenuItemId == y.MenuItemId)).ToList();

                        break;
                    }
                }

                // A null here also covers an order object that is neither IOrder nor PastOrder,
                // because then no branch runs.
                if (orderSaleData == null || !orderSaleData.Any())
                {
                    deps.Log.Value.Info("No order sale data to return!");
                    return;
                }
                
                // Excise stamps of open-for-bottling products that appear in the sale rows, most
                // recently opened first.
                var exciseStamps = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                    .Where(y => orderSaleData.Any(z => z.ExciseStamp == y.ExciseStamp))
                    .OrderByDescending(y => y.OpeningDate)
                    .Select(y => y.ExciseStamp)
                    .ToList();

                // Rows not yet sent to the server come first, because false sorts before true.
                // Within each group, rows follow the stamp list: with stamps [S2, S1], S2 rows
                // come before S1 rows. A stamp missing from the list gets index -1 and sorts ahead
                // of all listed stamps.
                orderSaleData = orderSaleData
                    .OrderBy(y => y.IsSentToServer)
                    .ThenBy(y => exciseStamps.IndexOf(y.ExciseStamp)).ToList();

                // Gets the requested products with their summed quantities, the candidate infos
                // and the sorted rows; an empty result means there is nothing to return.
                var calcOrderSaleData = BuildPartialReturnOrderSaleData(orderProductsToReturn, menuItems, orderSaleData, config.IsCocktailsByTechCard);

                if (!calcOrderSaleData.Any())
                {
                    return;
                }

                // Uses the resolved order id and number, which for a past order may be those of
                // the source order.
                ClosedOrderReturnProcessor.ReturnClosedOrderVolumes(calcOrderSaleData, orderId, orderNumber, deps.PluginOperations.Value, deps.StrongAlcoholOperations.Value,
                    deps.OrderSaleDataDbOperations.Value, deps.OpenForBottlingDbOperations.Value, deps.Log.Value);
                
                if (config.IsCocktailsByTechCard)
                {
                    ReturnCocktailVolumes(calcOrderSaleData, orderId);
                }
                else
                {
                    deps.Log.Value.Info("Cocktails by tech card is off!");
                }

            }
            catch (OperationCanceledException)
            {
                // A cancellation passes through unchanged.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is logged with the order id and rethrown as an
                // OperationCanceledException carrying a localized message, so callers see a single
                // exception type.
                deps.Log.Value.Error(
                    $"Error while {nameof(PartialOrderItemsRemovalTypeSelected)} [{x.Item1}] event: {ex.ExceptionMessages()}");
                throw new OperationCanceledException(UIResources.ErrorInExecutingStrongAlcoholReturnOperation);
            }
        }

        internal void SetReturnOrderSaleData(Guid productId, int returnVolume, IEnumerable<IOrderSaleDataEntityItem> orderSaleData,
            ref List<IOrderSaleDataEntityItem> returnOrderSaleData, bool isCocktails, Guid? menuItemId = null)
        {
            // Delegates unchanged; the list is passed by reference, so whatever the helper assigns
            // to it or adds reaches the caller.
            OrderReturnHelper.SetReturnOrderSaleData(productId, returnVolume, orderSaleData, ref returnOrderSaleData, isCocktails, menuItemId);
        }
    }
}
