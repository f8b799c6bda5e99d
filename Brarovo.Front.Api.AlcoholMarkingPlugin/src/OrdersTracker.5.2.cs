/*
 * Handles a partial return of order items whose removal type has no write-off, when strong alcohol
 * sale is on. It gathers the requested items that match strong-alcohol or cocktail-liquor menu
 * item infos and loads the sale data rows of the matching order. It then sorts those rows and
 * assigns the returned volume to them through SetReturnOrderSaleData. The picked rows go to
 * ReturnClosedOrderVolumes and, when cocktails by tech card is on, to ReturnCocktailVolumes. Any
 * failure other than cancellation is logged and rethrown as an OperationCanceledException with a
 * localized message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin {
    public partial class OrdersTracker : IDisposable {
        /// <summary>
        /// The argument carries the order id, the removed order item ids with their amounts, and
        /// the removal type id. An empty item list ends the method before any database query.
        /// </summary>
        private void PartialOrderItemsRemovalTypeSelected((Guid OrderId, IReadOnlyCollection<(Guid OrderItemId, decimal Amount)> OrderItems, Guid RemovalTypeId) x) {
            try {
                log.Value.Info($"Started {nameof(PartialOrderItemsRemovalTypeSelected)} with order Id {x.OrderId}");

                if (!isAllowedPartialReturn) {
                    return;
                }

                Config config = configService.Value.GetConfig();
                if (!config.IsUseStrongAlcohol) {
                    log.Value.Info("Strong alcohol sale is off!");
                    return;
                }
                IRemovalType removalType = PluginContext.Operations.TryGetRemovalTypeById(x.RemovalTypeId);
                // Only a removal type that is found and has WriteoffType.None goes on. A null
                // lookup result or any write-off type ends the method without a return.
                if (removalType == null || removalType.WriteoffType != WriteoffType.None) {
                    return;
                }

                // The order object must be ISerializable to go on. An object that is ISerializable
                // but neither IOrder nor PastOrder passes this check but leaves orderSaleData
                // null, so the check further down stops it.
                object isObject = GetReturnOrderObject(x.OrderId);
                if (!(isObject is ISerializable) || !x.OrderItems.Any()) {
                    return;
                }
                Guid orderId = Guid.Empty;
                int orderNumber = 0;

                List<IOrderSaleDataEntityItem> orderSaleData = null;
                List<(IProduct Product, Guid? SizeId, decimal Amount)> orderProductsToReturn = new List<(IProduct, Guid?, decimal)>();
                // Strong-alcohol menu item infos are always loaded. Cocktail liquor infos are
                // added only when cocktails are tracked by tech card, so both branches below match
                // against the combined list.
                List<IMenuItemProductInfoEntityItem> menuItems = openForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos().ToList();
                if (config.IsCocktailsByTechCard) {
                    List<IMenuItemProductInfoEntityItem> cocktails = openForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos().ToList();
                    menuItems.AddRange(cocktails);
                }

                switch (isObject) {
                    case IOrder orderEntity:
                        // Amounts are summed per order item id, so two entries for one item with
                        // 0.5 and 1 give an amount of 1.5.
                        orderProductsToReturn = orderEntity.Items
                                                           .OfType<IOrderProductItem>()
                                                           .Where(y => x.OrderItems.Any(z => z.OrderItemId == y.Id) && y.IsMenuItemProductInfo(y.Product.Id, y.Size?.Id))
                                                           .Select(y => (y.Product, y.Size?.Id, x.OrderItems
                                                                                                 .Where(z => z.OrderItemId == y.Id)
                                                                                                 .Sum(z => z.Amount)))
                                                           .ToList();
                        if (!orderProductsToReturn.Any()) {
                            return;
                        }
                        orderId = orderEntity.Id;
                        orderNumber = orderEntity.Number;

                        // The lookup is deferred and matches on both product id and size id, so a
                        // product sold in another size is not picked up.
                        IEnumerable<IMenuItemProductInfoEntityItem> orderMenuItems = menuItems.Where(y => orderProductsToReturn.Any(z => z.Product.Id == y.MenuItemId &&
                                                                                                                                        z.SizeId == y.SizeId));
                        // Sale rows are kept only when their raw product and menu item both match
                        // one of the selected menu item infos.
                        orderSaleData = orderSaleDataDbOperations.Value.GetOrderSaleData(orderEntity.Id)
                                                                .Where(y => orderMenuItems.Any(z => z.RawProductId == y.ProductId && z.MenuItemId == y.MenuItemId))
                                                                .ToList();
                        break;
                    case PastOrder pastOrderEntity:
                        // Past order items are matched against the menu item list directly, by
                        // product id and product size id.
                        orderProductsToReturn = pastOrderEntity.Items
                                                               .Where(y => x.OrderItems.Any(z => z.OrderItemId == y.Id) && 
                                                                           menuItems.Any(z => z.MenuItemId == y.Product.Id &&
                                                                                              z.SizeId == y.ProductSize?.Id))
                                                               .Select(y => (y.Product, y.ProductSize?.Id, x.OrderItems
                                                                                                            .Where(z => z.OrderItemId == y.Id)
                                                                                                            .Sum(z => z.Amount)))
                                                               .ToList();
                        if (!orderProductsToReturn.Any()) {
                            return;
                        }
                        // When source order info is present, its id and number are used, so sale
                        // data is read from the source order rather than from the past order
                        // itself.
                        if (pastOrderEntity.SourceOrderInfo != null) {
                            orderId = pastOrderEntity.SourceOrderInfo.OrderId;
                            orderNumber = pastOrderEntity.SourceOrderInfo.OrderNum;
                        } else {
                            orderId = pastOrderEntity.OrderId;
                            orderNumber = pastOrderEntity.Number;
                        }

                        orderMenuItems = menuItems.Where(y => orderProductsToReturn.Any(z => z.Product.Id == y.MenuItemId &&
                                                                                             z.SizeId == y.SizeId));
                        orderSaleData = orderSaleDataDbOperations.Value.GetOrderSaleData(orderId)
                                                                .Where(y => orderMenuItems.Any(z => z.RawProductId == y.ProductId && z.MenuItemId == y.MenuItemId))
                                                                .ToList();
                        break;
                }

                // Covers both an unmatched order type (null) and an order with no stored sale rows
                // for the returned products.
                if (orderSaleData == null || !orderSaleData.Any()) {
                    log.Value.Info("No order sale data to return!");
                    return;
                }

                // Builds the excise stamps of the matching open-for-bottling products, newest
                // opening date first, to rank the sale rows below.
                List<string> exciseStamps = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                                                                      .Where(y => orderSaleData.Any(z => z.ExciseStamp == y.ExciseStamp))
                                                                      .OrderByDescending(y => y.OpeningDate)
                                                                      .Select(y => y.ExciseStamp)
                                                                      .ToList();

                // Rows not yet sent to the server come first because false sorts before true.
                // Within each group, rows follow the excise stamp order. A stamp missing from the
                // list gets IndexOf -1 and so sorts ahead of the listed ones.
                orderSaleData = orderSaleData.OrderBy(y => y.IsSentToServer)
                                             .ThenBy(y => exciseStamps.IndexOf(y.ExciseStamp))
                                             .ToList();

                List<IOrderSaleDataEntityItem> returnOrderSaleData = new List<IOrderSaleDataEntityItem>();
                foreach ((IProduct product, Guid? sizeId, decimal amount) in orderProductsToReturn) {
                    // A strong-alcohol nomenclature takes precedence. Cocktail liquors are tried
                    // only when none is found and cocktails by tech card is on.
                    IMenuItemProductInfoEntityItem nomenclature = GetNomenclatureStrongAlcoholOrDefault(product, sizeId, menuItems);
                    if (nomenclature != null) {
                        // The volume to return is Volume times amount times 1000, truncated to
                        // int. For example, 0.05 × 3 × 1000 gives 150.
                        SetReturnOrderSaleData(nomenclature.RawProductId, (int)(nomenclature.Volume * amount * 1000), orderSaleData, ref returnOrderSaleData, false);
                    }
                    else if (config.IsCocktailsByTechCard) {
                        IEnumerable<IMenuItemProductInfoEntityItem> nomenclatures = GetNomenclaturesCocktailLiquor(product, sizeId, menuItems);
                        foreach (IMenuItemProductInfoEntityItem liquor in nomenclatures) {
                            // Each liquor in a cocktail claims its own rows through the cocktail
                            // volume field.
                            SetReturnOrderSaleData(liquor.RawProductId, (int)(liquor.Volume * amount * 1000), orderSaleData, ref returnOrderSaleData, true);
                        }
                    }
                }

                // When no row could take any volume, nothing is returned.
                if (!returnOrderSaleData.Any()) {
                    return;
                }
                ReturnClosedOrderVolumes(returnOrderSaleData, orderId, orderNumber);
                if (config.IsCocktailsByTechCard) {
                    ReturnCocktailVolumes(returnOrderSaleData, orderId);
                }
                else {
                    log.Value.Info($"Cocktails by tech card is off!");
                }
            } catch (OperationCanceledException) {
                throw;
            }
            catch (Exception e) {
                log.Value.Error($"Error while {nameof(PartialOrderItemsRemovalTypeSelected)} [{x.OrderId}] event: {e.ExceptionMessages()}");
                throw new OperationCanceledException(UIResources.ErrorInExecutingStrongAlcoholReturnOperation);
            }
        }


        /// <summary>
        /// Greedily assigns returnVolume to the rows for productId, in the order of orderSaleData.
        /// Rows already in returnOrderSaleData, for example those claimed by an earlier product,
        /// are skipped. Each row that fits whole is added as is. The row that would overshoot gets
        /// its volume field overwritten with the remainder, is added, and ends the walk. For
        /// example, with 150 to return and two rows of 100, the first row is added whole, leaving
        /// 50, and the second row's volume is set to 50 before it is added.
        /// </summary>
        private void SetReturnOrderSaleData(Guid productId, int returnVolume, IEnumerable<IOrderSaleDataEntityItem> orderSaleData, ref List<IOrderSaleDataEntityItem> returnOrderSaleData, bool isCocktails) {
            foreach (IOrderSaleDataEntityItem row in orderSaleData.Except(returnOrderSaleData)) {
                // Also stops once an exact fit has brought the remainder to zero.
                if (returnVolume <= 0) {
                    return;
                }

                if (row.ProductId != productId) {
                    continue;
                }

                int previousVolume = returnVolume;
                // Cocktail returns draw from CocktailsVolume, and the others draw from
                // ClosedVolume.
                int rowVolume = isCocktails ? row.CocktailsVolume : row.ClosedVolume;
                returnVolume -= rowVolume;
                // A result of exactly zero means the row is consumed whole, and the next iteration
                // exits.
                if (returnVolume >= 0) {
                    returnOrderSaleData.Add(row);
                }
                else {
                    // This mutates the shared row object itself, so the reduced volume is what the
                    // return methods later see.
                    if (isCocktails) {
                        row.CocktailsVolume = previousVolume;
                    }
                    else {
                        row.ClosedVolume = previousVolume;
                    }

                    returnOrderSaleData.Add(row);
                    return;
                }
            }
        }
    }
}
