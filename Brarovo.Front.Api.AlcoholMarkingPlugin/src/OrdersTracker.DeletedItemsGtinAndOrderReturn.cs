/*
 * Keeps the plugin's per-order external data in step with the order being edited, and starts
 * strong-alcohol returns when an order is removed. The draught-beer routine compares each
 * draught-beer item with its stored entry and asks for a tap for new items. It returns entries to
 * drop and items to delete instead of changing the order itself. FillGtinOnOrderChanged runs the
 * common-mark or packed-beer equivalent inside a current-order edit under syncObject, collecting
 * deletions through callbacks and applying them afterwards with retries. RemovalTypeSelected and
 * both DoOrderReturn overloads check config and stored sale data before handing off to
 * ProceedReturn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK;
using Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Screens;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public partial class OrdersTracker : IDisposable
    {
        /// <summary>
        /// Returns a tuple: ids of order items the caller should delete, the possibly rebuilt
        /// external data, and whether that data changed. The order itself is not modified here.
        /// Entries are only added or edited in place, and the stale ones are dropped at the end.
        /// </summary>
        private (IReadOnlyCollection<Guid>, OrderBeerInfoJsonVersionWithLoadTTK, bool) CreateDraughtBeerDeletedOrderItemsAndExternalData(
            IOrder order, IViewManager viewManager, IReadOnlyCollection<IMenuItemProductInfoEntityItem> products,
            bool canBeCancelled)
        {
            List<Guid> deletedOrderItemsId = new List<Guid>();
            bool isNeedUpdateExternalData = false;
            // Taps are read once and reused for every item, so the tap list stays the same while
            // the user is asked about several items.
            var currentTaps = deps.KegTapAndAmountDbOperations.Value.GetAllKegTaps().ToList();
            var externalDataJson = order.ReadOrderExternalData<OrderBeerInfoJsonVersionWithLoadTTK>();

            foreach (var orderProductItem in order.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted))
            {
                // Items with no draught-beer nomenclature are ignored entirely. Their stale
                // entries, if any, are still removed by the filter after the loop.
                var nomenclature = GetNomenclatureDraughtBeerOrDefault(orderProductItem, products);

                if (nomenclature != null)
                {
                    // SingleOrDefault throws if two stored entries share one order item id, so
                    // entries must stay unique per order item.
                    var orderItemDraughtBeerInfoJson =
                        externalDataJson.Items.SingleOrDefault(i => i.OrderItemId == orderProductItem.Id);

                    if (orderItemDraughtBeerInfoJson != null)
                    {
                        //если редактируем уже вставленные элементы заказа, то по минимуму навешиваем отметку
                        if (orderItemDraughtBeerInfoJson.Amount != orderProductItem.Amount)
                        {
                            // An item that already has an entry keeps its tap. Only the amount and
                            // portion volume are synced, and the flag is raised only when one of
                            // them actually differs.
                            orderItemDraughtBeerInfoJson.Amount = orderProductItem.Amount;
                            isNeedUpdateExternalData = true;
                        }

                        if (orderItemDraughtBeerInfoJson.PortionVolume != nomenclature.Volume)
                        {
                            orderItemDraughtBeerInfoJson.PortionVolume = nomenclature.Volume;
                            isNeedUpdateExternalData = true;
                        }
                    }
                    else
                    {
                        // Candidate taps must have a product that equals the item's product, or
                        // equals the raw product mapped to that menu item in products. A tap with
                        // no product is never offered.
                        var currentTap = InputTap(viewManager,
                            currentTaps
                                .Where(t =>
                                    t.ProductId.HasValue &&
                                    (t.ProductId == orderProductItem.Product.Id ||
                                     products.Any(i => i.MenuItemId == orderProductItem.Product.Id && i.RawProductId == t.ProductId)))
                                .ToList(),
                            orderProductItem.Product.Name, orderProductItem.Amount);

                        // A null result means no tap was chosen.
                        if (currentTap == null)
                        {
                            // When cancelling is allowed, the whole operation is aborted with a
                            // message and nothing collected so far is returned.
                            if (canBeCancelled)
                            {
                                throw new OperationCanceledException(UIResources
                                    .CannotFinishOperationBecauseOfDraughtBeer);
                            }

                            // Printed items cannot be deleted, so the user is only told about it.
                            // The item remains without an entry and will be prompted for again on
                            // the next pass.
                            if (orderProductItem.PrintTime.HasValue)
                            {
                                viewManager.ShowErrorPopup(
                                    string.Format(UIResources.PrintedOrderProductItemCannotDeletedFormat,
                                        orderProductItem.Product.Name, orderProductItem.Amount), null);
                            }
                            else
                            {
                                deletedOrderItemsId.Add(orderProductItem.Id);
                            }
                        }
                        else
                        {
                            // A new entry links the order item, product, size and the chosen tap's
                            // commodity mark. It stores the current amount and volume, and its
                            // remaining numeric fields start at zero.
                            externalDataJson.Items.Add(new OrderItemBeerInfoJsonVersionWithLoadTTK(
                                orderProductItem.Id,
                                orderProductItem.Product.Id,
                                currentTap.CommodityMark,
                                orderProductItem.Amount,
                                0,
                                nomenclature.Volume,
                                orderProductItem.Size?.Id,
                                0M, 0M));
                            isNeedUpdateExternalData = true;
                        }
                    }
                }
            }

            // Removals go to a clone because the loop below enumerates externalDataJson.Items, and
            // removing from a list while enumerating it would throw.
            OrderBeerInfoJsonVersionWithLoadTTK orderDataClone = (OrderBeerInfoJsonVersionWithLoadTTK)externalDataJson.Clone();

            // An entry survives only if some non-deleted order item with the same id is a product
            // item matching the entry's product and size. For example, if an item's size is
            // changed, IsMenuItemProductInfo fails and its entry is dropped.
            foreach (var orderItem in externalDataJson.Items.Where(t =>
                order.Items.Where(i => !i.Deleted).All(i =>
                    i.Id != t.OrderItemId
                    || !(i is IOrderProductItem orderProduct) ||
                    !orderProduct.IsMenuItemProductInfo(t.ProductId, t.SizeId))))
            {
                orderDataClone.Items.Remove(orderItem);
            }

            // A smaller count in the clone means something was dropped, and only then is the clone
            // returned.
            if (orderDataClone.Items.Count != externalDataJson.Items.Count)
            {
                externalDataJson = orderDataClone;
                isNeedUpdateExternalData = true;
            }

            return ((IReadOnlyCollection<Guid>)deletedOrderItemsId, externalDataJson, isNeedUpdateExternalData);
        }

        /// <summary>
        /// Does nothing unless the IsNeed… check says the order needs external data. Otherwise it
        /// edits the current order to build the data, then writes the data and the deletions back.
        /// </summary>
        private void FillGtinOnOrderChanged(IOrder order, bool isPackedBeer)
        {
            // The flag decides whether failures reach the user. It stays true through the early
            // checks, is false only while the edit is being acquired, and becomes true again once
            // the callback runs. A failure to enter the edit is therefore only logged as a
            // warning.
            var showExceptionMessage = true;

            try
            {
                // Serializes concurrent order-change handling so two passes do not build and write
                // external data for the same order at once.
                lock (syncObject)
                {
                    var externalDataExtended = new CommonExternalDataExtended();
                    var deletedOrderItemsId = new List<Guid>();
                    var deletedOrderItemsModifiersId = new List<(Guid orderItemId, Guid modifierId)>();

                    IReadOnlyCollection<IMenuItemProductInfoEntityItem> products = null;

                    if (isPackedBeer)
                    {
                        // Only packed-beer products marked IsUse count, and the same list is
                        // passed on to CreateCommonMarkExternalData.
                        products = deps.KegTapAndAmountDbOperations.Value
                            .GetPackedBeerAlcoholMenuItemProductInfos().Where(p => p.IsUse).ToList();

                        if (!IsNeedFillPackedBeerExternalData(order, products))
                        {
                            return;
                        }
                    }
                    else if (!IsNeedFillCommonMarkExternalData(order))
                    {
                        return;
                    }

                    showExceptionMessage = false;

                    deps.Log.Value.Info("Trying to edit current order for FillGtinOnOrderChanged");

                    // The edit callback ignores a current order whose id differs from the changed
                    // order. x.Item3 serves both as the view for prompts and as the popup target.
                    deps.PluginOperations.Value.TryEditCurrentOrder(x =>
                    {
                        showExceptionMessage = true;
                        if (order.Id != x.Item1.Id)
                        {
                            return;
                        }
                        externalDataExtended = CreateCommonMarkExternalData(x.Item3, x.Item1, products,
                            orderProductItem =>
                            {
                                // Callback for an item that must go: printed items get an error
                                // popup and stay, while others are queued for deletion.
                                if (orderProductItem.PrintTime.HasValue)
                                {
                                    x.Item3.ShowErrorPopup(string.Format(UIResources.PrintedOrderProductItemCannotDeletedFormat,
                                        orderProductItem.Product.Name, orderProductItem.Amount), null);
                                    return;
                                }

                                deletedOrderItemsId.Add(orderProductItem.Id);
                            },
                            (orderProductItem, orderModifierItem) =>
                            {
                                // Callback for a single modifier: the same printed-item rule
                                // applies first.
                                if (orderProductItem.PrintTime.HasValue)
                                {
                                    x.Item3.ShowErrorPopup(string.Format(UIResources.PrintedOrderProductItemCannotDeletedFormat,
                                        orderProductItem.Product.Name, orderProductItem.Amount), null);
                                    return;
                                }

                                var fixedSimpleModifier = orderProductItem.AvailableSimpleModifiers.FirstOrDefault(i =>
                                    i.Product.Id == orderModifierItem.Product.Id);

                                // A modifier whose available simple modifier has minimum amount
                                // zero can be removed alone. Otherwise the whole item is queued
                                // once, guarded by Contains because several modifiers of one item
                                // may hit this path.
                                if (fixedSimpleModifier != null && fixedSimpleModifier.MinimumAmount == 0)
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

                        // A non-null result carries data without entries for deleted items, so it
                        // replaces the built data and forces an update.
                        OrderCommonMarkInfoJson deletedExternalDataJson =
                            CreateOrderCommonMarkInfoJsonWithoutDeleted(externalDataExtended.OrderExternalData, order);

                        if (deletedExternalDataJson != null)
                        {
                            externalDataExtended.OrderExternalData = deletedExternalDataJson;
                            externalDataExtended.IsNeedUpdateExternalData = true;
                        }
                    });

                    // Writing happens after TryEditCurrentOrder returns, still under the lock, and
                    // is retried while an entity-modified exception occurs. The empty array means
                    // no amounts are changed, and the source name depends on the plugin mode.
                    if (deletedOrderItemsId.Any() || deletedOrderItemsModifiersId.Any() ||
                        externalDataExtended.IsNeedUpdateExternalData)
                    {
                        RetryHelper.ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
                            UpdateOrderExternalDataAmountAndDeletedItems(externalDataExtended.IsNeedUpdateExternalData,
                                externalDataExtended.OrderExternalData,
                                Array.Empty<(decimal, Guid)>(), deletedOrderItemsId, deletedOrderItemsModifiersId, isPackedBeer ? "PackedBeerAlcoholMarkingPlugin" : "CommonMarkAlcoholMarkingPlugin")
                        );
                    }
                }
            }
            catch (NotSupportedException ex)
            {
                // A NotSupportedException while acquiring the edit means the screen changed and is
                // only logged. Otherwise the user gets a mode-specific warning.
                if (!showExceptionMessage)
                {
                    deps.Log.Value.Warn("Could not acquire TryEditCurrentOrder, NotSupportedException, front changed the screen status, skipping");
                }
                else
                {
                    deps.PluginOperations.Value.AddWarningMessage(isPackedBeer ? UIResources.ErrorOrderChangedPackedBeerOnNotSupportedScreen : UIResources.ErrorOrderChangedCommonMarkOnNotSupportedScreen,
                        isPackedBeer ? UIResources.NotificationPluginName : UIResources.NotificationCommonMarkPluginName,
                        null);

                    deps.Log.Value.Error($"Error while OrderChanged FillGtin [{order?.Id}] event: {ex.Message}");
                }
            }
            catch (Exceptions.EntityNotFoundException entityNotFoundException)
            {
                deps.Log.Value.Error($"Error while OrderChanged FillGtin [{order?.Id}] event: {entityNotFoundException.Message}");
            }
            catch (Exception exception)
            {
                // Any other failure follows the same rule as above: a log warning while acquiring
                // the edit, otherwise an error notification and a log entry.
                if (!showExceptionMessage)
                {
                    deps.Log.Value.Warn("Could not acquire TryEditCurrentOrder, front changed the screen status, skipping");
                }
                else
                {
                    deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorWhileOrderChanged,
                        isPackedBeer
                            ? UIResources.NotificationPluginName
                            : UIResources.NotificationCommonMarkPluginName, null);

                    deps.Log.Value.Error($"Error while OrderChanged FillGtin [{order?.Id}] event: {exception.ExceptionMessages()}");
                }
            }
        }

        #region Обработчик события отмены оплаты заказа

        /// <summary>
        /// The tuple holds the order id and the selected removal type id. An empty removal type id
        /// clears both return flags and does nothing else.
        /// </summary>
        internal void RemovalTypeSelected((Guid, Guid) x)
        {
            deps.Log.Value.Info($"Started {nameof(RemovalTypeSelected)} with order Id {x.Item1}");

            if (x.Item2 == default)
            {
                isAllowedPartialReturn = false;
                isOrderReturned = false;
                return;
            }

            // On the order edit screen the return runs only if one of the flags was set. Both
            // flags are then cleared, so one flag setting allows at most one return.
            if (currentScreen is IOrderEditScreen) // on screen of Payment operation, we can't check writeoff
            {
                if (!isOrderReturned && !isAllowedPartialReturn)
                {
                    return;
                }

                isAllowedPartialReturn = false;
                isOrderReturned = false;
            }

            var removalType = deps.PluginOperations.Value.TryGetRemovalTypeById(x.Item2);

            // Unknown removal types, and types that write stock off, do not trigger a return.
            if (removalType == null || removalType.WriteoffType != WriteoffType.None)
            {
                return;
            }

            DoOrderReturn(x.Item1, null);
        }

        /// <summary>
        /// Returns early when strong alcohol is off or the order has no stored sale data.
        /// OperationCanceledException is rethrown unchanged so cancellation reaches the caller. Any
        /// other error is logged and turned into an OperationCanceledException with a
        /// return-failure message.
        /// </summary>
        private void DoOrderReturn(IOrder order, IReadOnlyCollection<IOrderProductItem> itemsWithRemovalTypes)
        {
            try
            {
                deps.Log.Value.Info($"Started {nameof(DoOrderReturn)} with order: {order.Id}, number: {order.Number}");

                var config = deps.ConfigService.Value.GetConfig();
                if (!config.IsUseStrongAlcohol)
                {
                    deps.Log.Value.Info("Strong alcohol sale is off!");
                    return;
                }

                var orderSaleData = deps.OrderSaleDataDbOperations.Value.GetOrderSaleData(order.Id);
                if (!orderSaleData.Any())
                {
                    deps.Log.Value.Info($"No order sale data found to refund by order: {order.Id}!");
                    return;
                }

                ProceedReturn(order, itemsWithRemovalTypes, orderSaleData, config);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while DoOrderReturn [{order.Id}] event: {ex.Message}");
                throw new OperationCanceledException(UIResources.ErrorInExecutingStrongAlcoholReturnOperation);
            }
        }

        /// <summary>
        /// Resolves the order through GetReturnOrderObject and stops if that yields no IOrder.
        /// </summary>
        private void DoOrderReturn(Guid orderId, IReadOnlyCollection<IOrderProductItem> itemsWithRemovalTypes)
        {
            try
            {
                deps.Log.Value.Info($"Started {nameof(DoOrderReturn)} with order Id {orderId}");

                var config = deps.ConfigService.Value.GetConfig();
                if (!config.IsUseStrongAlcohol)
                {
                    deps.Log.Value.Info("Strong alcohol sale is off!");
                    return;
                }

                if (!(GetReturnOrderObject(orderId) is IOrder order))
                {
                    return;
                }

                // Sale data is first looked up under the resolved order's id. If none is found, it
                // is looked up under the original id, and that order is then loaded by id so
                // ProceedReturn gets the order the data belongs to.
                var orderSaleData = deps.OrderSaleDataDbOperations.Value.GetOrderSaleData(order.Id);
                if (!orderSaleData.Any())
                {
                    orderSaleData = deps.OrderSaleDataDbOperations.Value.GetOrderSaleData(orderId);
                    if (!orderSaleData.Any())
                    {
                        deps.Log.Value.Info($"No order sale data found to refund by order: {orderId}!");
                        return;
                    }

                    order = deps.PluginOperations.Value.TryGetOrderById(orderId);
                    if (order == null)
                    {
                        return;
                    }
                }

                ProceedReturn(order, itemsWithRemovalTypes, orderSaleData, config);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while DoOrderReturn [{orderId}] event: {ex.ExceptionMessages()}");
                throw new OperationCanceledException(UIResources.ErrorInExecutingStrongAlcoholReturnOperation);
            }
        }
        #endregion
    }
}
