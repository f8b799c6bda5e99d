/*
 * Keeps alcohol-marking data in step with order changes and starts strong-alcohol returns when a
 * removal type is chosen. The draught-beer and GTIN handlers share one pattern under the shared
 * syncObject lock. First a precheck on the order decides whether any work is needed. Then, inside
 * the TryEditCurrentOrder callback, the new external data and the items or modifiers to delete are
 * worked out, and afterwards they are written through UpdateOrderExternalDataAmountAndDeletedItems
 * wrapped in ExecuteActionSeveralTimesWhileEntityModifiedException. Errors in those handlers are
 * logged and shown as notifications rather than rethrown. Removal-type selection leads to
 * DoOrderReturn, which checks configuration and stored sale data before calling ProceedReturn.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Configuration;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DocumentDeadCodes;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.PackedBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.CodesAccountUtm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.UIData;
using Brarovo.Front.Api.Attributes.JetBrains;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Kitchen;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Screens;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using Order = Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Data.Order;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public partial class OrdersTracker : IDisposable
    {
        /// <summary>
        /// Brings an order's draught-beer external data in line with its items. Only product infos
        /// with IsUse set are used, and that same filtered list feeds both the precheck and the
        /// edit. No exception leaves this method.
        /// </summary>
        private void FillTapVersionWithLoadTTK(IOrder order)
        {
            try
            {
                // The same syncObject is locked by FillGtinOnOrderChanged, so these two handlers
                // never run their bodies at the same time on this instance.
                lock (syncObject)
                {
                    if (!CanUpdateOrder(order))
                    {
                        return;
                    }

                    OrderBeerInfoJsonVersionWithLoadTTK orderBeerExternalData = null;
                    // Starts empty, and orderBeerExternalData starts null, so if the edit callback
                    // returns early the check below finds nothing to write.
                    IReadOnlyCollection<Guid> deletedOrderItemsId = new List<Guid>();

                    var products = kegTapAndAmountDbOperations.Value.GetKegMenuItemProductInfos()
                        .Where(p => p.IsUse).ToList();

                    var isNeedUpdateExternalData = false;

                    if (!IsNeedFillExternalDataVersionWithLoadTTK(order, products))
                    {
                        return;
                    }

                    PluginContext.Operations.TryEditCurrentOrder(x =>
                    {
                        // The callback edits whichever order is current; when that is not the
                        // changed order, nothing is computed and the locals keep their empty
                        // values.
                        if (order.Id != x.Order.Id)
                        {
                            return;
                        }

                        (deletedOrderItemsId, orderBeerExternalData, isNeedUpdateExternalData) =
                            CreateDraughtBeerDeletedOrderItemsAndExternalData(x.Order, x.ViewManager, products, false);
                    });

                    // The write happens after the edit callback, and only when items must be
                    // deleted or the data changed; the amount and modifier lists passed are empty
                    // here.
                    if (deletedOrderItemsId.Any() || isNeedUpdateExternalData)
                    {
                        ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
                        {
                            UpdateOrderExternalDataAmountAndDeletedItems(isNeedUpdateExternalData, orderBeerExternalData, Array.Empty<(decimal, Guid)>(), deletedOrderItemsId, Array.Empty<(Guid Order, Guid Product)>());
                        });
                    }
                }
            }
            catch (NotSupportedException e)
            {
                PluginContext.Operations.AddWarningMessage(
                    UIResources.ErrorOrderChangedOnNotSupportedScreen,
                    UIResources.NotificationDraftAlcoholPluginName);

                log.Value.Error($"Error while OrderChanged FillTapVersionWithLoadTTK [{order?.Id}] event: {e.Message}");
            }
            catch (EntityNotFoundException e)
            {
                log.Value.Error($"Error while OrderChanged FillTapVersionWithLoadTTK [{order?.Id}] event: {e.Message}");
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage(
                    UIResources.ErrorWhileOrderChanged,
                    UIResources.NotificationDraftAlcoholPluginName);

                log.Value.Error($"Error while OrderChanged FillTapVersionWithLoadTTK [{order?.Id}] event: {e.ExceptionMessages()}");
            }
        }

        /// <summary>
        /// Walks the non-deleted product items that resolve to a draught-beer product. Existing
        /// entries get their amount and volume synced; a new item makes the user pick a tap, and
        /// the choice is stored as a new entry. Entries that no longer match a live item are then
        /// dropped. The flag reports whether anything changed.
        /// </summary>
        private (IReadOnlyCollection<Guid> deletedOrderItemsId, OrderBeerInfoJsonVersionWithLoadTTK externalData, bool isNeedUpdateExternalData)
            CreateDraughtBeerDeletedOrderItemsAndExternalData(IOrder order, IViewManager viewManager, IReadOnlyCollection<IMenuItemProductInfoEntityItem> products, bool canBeCancelled)
        {
            var deletedOrderItemsId = new List<Guid>();
            var isNeedUpdateExternalData = false;
            // All taps are loaded once and filtered per item below.
            var taps = kegTapAndAmountDbOperations.Value.GetAllKegTaps().ToList();

            // Entries of this object are mutated in place, so the returned data carries both
            // updates and new entries.
            var orderBeerExternalData = order.ReadOrderExternalData<OrderBeerInfoJsonVersionWithLoadTTK>();
            foreach (var orderProductItem in
                order.Items.OfType<IOrderProductItem>().Where(i => i.Deleted == false))
            {
                var product = GetNomenclatureDraughtBeerOrDefault(orderProductItem, products);
                if (product == null)
                {
                    continue;
                }

                // At most one entry per order item is expected; SingleOrDefault throws
                // InvalidOperationException if two share an OrderItemId.
                var beer =
                    orderBeerExternalData.Items.SingleOrDefault(
                        i => i.OrderItemId == orderProductItem.Id);
                // An item already recorded is not asked for a tap again; only its amount and
                // portion volume are synced. For example, an entry with amount 1 for an item now
                // at 2 is set to 2 and the flag is raised.
                if (beer != null)
                {
                    if (beer.Amount != orderProductItem.Amount)
                    {
                        beer.Amount = orderProductItem.Amount;
                        isNeedUpdateExternalData = true;
                    }

                    if (beer.PortionVolume != product.Volume)
                    {
                        beer.PortionVolume = product.Volume;
                        isNeedUpdateExternalData = true;
                    }

                    continue;
                }

                // The candidate taps are those whose ProductId equals the item's product id, or
                // whose ProductId is the RawProductId of an active product info with this item's
                // menu id.
                var tapKeg = InputTap(viewManager, taps.Where(t =>
                    (t.ProductId != null && t.ProductId == orderProductItem.Product.Id) ||
                    products.Any(i => (i.MenuItemId == orderProductItem.Product.Id &&
                                       i.RawProductId == t.ProductId)))
                    .ToList()
                    , orderProductItem.Product.Name, orderProductItem.Amount);

                // A null tap means no tap was chosen. When cancellation is allowed the whole
                // operation aborts. Otherwise a printed item is kept and only an error popup is
                // shown, while an unprinted item is queued for deletion.
                if (tapKeg == null)
                {
                    if (canBeCancelled)
                    {
                        throw new OperationCanceledException(UIResources.CannotFinishOperationBecauseOfDraughtBeer);
                    }

                    if (orderProductItem.PrintTime.HasValue)
                    {
                        viewManager.ShowErrorPopup(
                            string.Format(UIResources.PrintedOrderProductItemCannotDeletedFormat,
                                orderProductItem.Product.Name, orderProductItem.Amount));

                        continue;
                    }

                    deletedOrderItemsId.Add(orderProductItem.Id);

                    continue;
                }

                // The new entry records the order item, product, the tap's commodity mark, amount,
                // portion volume and size id; the three other numeric fields start at zero.
                orderBeerExternalData.Items.Add(
                    new OrderItemBeerInfoJsonVersionWithLoadTTK(orderProductItem.Id,
                        orderProductItem.Product.Id,
                        tapKeg.CommodityMark, orderProductItem.Amount, 0,
                        product.Volume,
                        orderProductItem.Size?.Id, 0, 0));

                isNeedUpdateExternalData = true;
            }

            // The clone is pruned while the original is enumerated, because removing from the
            // collection being iterated would throw.
            var newOrderBeerExternalData = (OrderBeerInfoJsonVersionWithLoadTTK)orderBeerExternalData.Clone();
            // An entry survives only if some non-deleted order item has its OrderItemId and
            // matches its ProductId and SizeId via IsMenuItemProductInfo. For example, an entry
            // whose item was deleted, or whose size was changed, has no match and is removed.
            foreach (var externalDataItem in orderBeerExternalData.Items.Where(t => order.Items.Where(i => i.Deleted == false).All(i =>
                i.Id != t.OrderItemId ||
                !(i is IOrderProductItem orp && orp.IsMenuItemProductInfo(t.ProductId, t.SizeId)))))
            {
                newOrderBeerExternalData.Items.Remove(externalDataItem);
            }

            // A drop in the count shows that pruning happened; only then does the clone replace
            // the data and raise the flag.
            if (newOrderBeerExternalData.Items.Count != orderBeerExternalData.Items.Count)
            {
                orderBeerExternalData = newOrderBeerExternalData;
                isNeedUpdateExternalData = true;
            }

            return (deletedOrderItemsId, orderBeerExternalData, isNeedUpdateExternalData);
        }

        /// <summary>
        /// Same flow as the draught-beer handler, for packed beer when isPackedBeer is true and for
        /// common marking otherwise. Only the packed-beer path loads product infos; the common-mark
        /// path passes null products and its precheck looks only at the order.
        /// </summary>
        private void FillGtinOnOrderChanged(IOrder order, bool isPackedBeer)
        {
            try
            {
                lock (syncObject)
                {
                    var externalDataExtended = new CommonExternalDataExtended();
                    var deletedOrderItemsId = new List<Guid>();
                    var deletedOrderItemsModifiersId = new List<(Guid Order, Guid Product)>();
                    IReadOnlyCollection<IMenuItemProductInfoEntityItem> products = null;

                    if (isPackedBeer)
                    {
                        products = kegTapAndAmountDbOperations.Value.GetPackedBeerAlcoholMenuItemProductInfos()
                            .Where(p => p.IsUse).ToList();

                        if (!IsNeedFillPackedBeerExternalData(order, products))
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (!IsNeedFillCommonMarkExternalData(order))
                        {
                            return;
                        }
                    }

                    PluginContext.Operations.TryEditCurrentOrder(x =>
                    {
                        if (order.Id != x.Order.Id)
                        {
                            return;
                        }

                        // The first callback handles a whole product item and the second a single
                        // modifier. Both leave printed items untouched and show a popup instead.
                        externalDataExtended = CreateCommonMarkExternalData(x.ViewManager, x.Order, products,
                            orderProductItem =>
                            {
                                if (orderProductItem.PrintTime.HasValue)
                                {
                                    x.ViewManager.ShowErrorPopup(string.Format(UIResources.PrintedOrderProductItemCannotDeletedFormat,
                                            orderProductItem.Product.Name, orderProductItem.Amount));

                                    return;
                                }

                                deletedOrderItemsId.Add(orderProductItem.Id);
                            },
                            (orderProductItem, orderModifierItem) =>
                            {
                                if (orderProductItem.PrintTime.HasValue)
                                {
                                    x.ViewManager.ShowErrorPopup(string.Format(UIResources.PrintedOrderProductItemCannotDeletedFormat,
                                            orderProductItem.Product.Name, orderProductItem.Amount));

                                    return;
                                }

                                var fixedSimpleModifier = orderProductItem.AvailableSimpleModifiers.FirstOrDefault(
                                    i => i.Product.Id == orderModifierItem.Product.Id);

                                // A modifier is removed on its own only when it matches an
                                // available simple modifier with MinimumAmount 0. If no such
                                // modifier is found, or its minimum is above zero, the whole
                                // product item is queued instead, at most once. For example, a
                                // modifier with MinimumAmount 1 causes its parent item to be
                                // deleted.
                                if (fixedSimpleModifier?.MinimumAmount == 0)
                                {
                                    deletedOrderItemsModifiersId.Add((orderProductItem.Id, orderModifierItem.Id));
                                }
                                else
                                {
                                    if (!deletedOrderItemsId.Contains(orderProductItem.Id))
                                    {
                                        deletedOrderItemsId.Add(orderProductItem.Id);
                                    }
                                }
                            }, false, isPackedBeer);

                        // Entries belonging to deleted items are stripped afterwards; a null
                        // result means nothing was removed, and the built data is kept.
                        var newOrderMark = CreateOrderCommonMarkInfoJsonWithoutDeleted(externalDataExtended.OrderExternalData, order);
                        if (newOrderMark != null)
                        {
                            externalDataExtended.OrderExternalData = newOrderMark;
                            externalDataExtended.IsNeedUpdateExternalData = true;
                        }
                    });

                    if (deletedOrderItemsId.Any() || deletedOrderItemsModifiersId.Any() || externalDataExtended.IsNeedUpdateExternalData)
                    {
                        ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
                        {
                            // The final argument names the plugin the update belongs to, chosen by
                            // isPackedBeer.
                            UpdateOrderExternalDataAmountAndDeletedItems(
                                externalDataExtended.IsNeedUpdateExternalData,
                                externalDataExtended.OrderExternalData,
                                Array.Empty<(decimal Amount, Guid OrderitemId)>(), deletedOrderItemsId,
                                deletedOrderItemsModifiersId, isPackedBeer ? nameof(PackedBeerAlcoholMarkingPlugin) : nameof(CommonMarkAlcoholMarkingPlugin));
                        });
                    }
                }
            }
            catch (NotSupportedException e)
            {
                // The notification texts and plugin name follow isPackedBeer, and each of the
                // three exception types gets the same treatment as in the draught-beer handler.
                PluginContext.Operations.AddWarningMessage(
                    isPackedBeer ? UIResources.ErrorOrderChangedPackedBeerOnNotSupportedScreen : UIResources.ErrorOrderChangedCommonMarkOnNotSupportedScreen,
                    isPackedBeer ? UIResources.NotificationPluginName : UIResources.NotificationCommonMarkPluginName);

                log.Value.Error($"Error while OrderChanged FillGtin [{order?.Id}] event: {e.Message}");
            }
            catch (EntityNotFoundException e)
            {
                log.Value.Error($"Error while OrderChanged FillGtin [{order?.Id}] event: {e.Message}");
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage(UIResources.ErrorWhileOrderChanged,
                    isPackedBeer ? UIResources.NotificationPluginName : UIResources.NotificationCommonMarkPluginName);

                log.Value.Error($"Error while OrderChanged FillGtin [{order?.Id}] event: {e.ExceptionMessages()}");
            }
        }

        /// <summary>
        /// A default removal type id only clears both return flags. On an order edit screen the
        /// return goes ahead only if one of the flags was set, and both are cleared. After that,
        /// only a known removal type whose WriteoffType is None leads to a return.
        /// </summary>
        private void RemovalTypeSelected((Guid Order, Guid removalType) x)
        {
            log.Value.Info($"Started {nameof(RemovalTypeSelected)} with order Id {x.Order}");
            if (x.removalType == default)
            {
                isAllowedPartialReturn = false;
                isOrderReturned = false;
                return;
            }

            if (currentScreen is IOrderEditScreen)
            {
                if (!isOrderReturned && !isAllowedPartialReturn)
                {
                    return;
                }

                isAllowedPartialReturn = false;
                isOrderReturned = false;
            }

            var removalType = PluginContext.Operations.TryGetRemovalTypeById(x.removalType);
            if (removalType == null || removalType.WriteoffType != WriteoffType.None)
            {
                return;
            }

            DoOrderReturn(x.Order);
        }

        /// <summary>
        /// Nothing happens when strong alcohol is disabled in the config or no sale data is stored
        /// for the order; otherwise ProceedReturn receives the order, the optional items and the
        /// loaded data.
        /// </summary>
        private void DoOrderReturn(IOrder order, IReadOnlyCollection<IOrderProductItem> itemsWithRemovalTypes = null)
        {
            try
            {
                log.Value.Info($"Started {nameof(DoOrderReturn)} with order: {order.Id}, number: {order.Number}");

                var config = configService.Value.GetConfig();

                if (!config.IsUseStrongAlcohol)
                {
                    log.Value.Info("Strong alcohol sale is off!");
                    return;
                }

                var orderSaleData = orderSaleDataDbOperations.Value.GetOrderSaleData(order.Id);
                if (!orderSaleData.Any())
                {
                    log.Value.Info($"No order sale data found to refund by order: {order.Id}!");
                    return;
                }
                ProceedReturn(order, itemsWithRemovalTypes, orderSaleData, config);
            }
            catch(OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while DoOrderReturn [{order.Id}] event: {e.Message}");
                throw new OperationCanceledException(UIResources.ErrorInExecutingStrongAlcoholReturnOperation);
            }
        }
    }
}
