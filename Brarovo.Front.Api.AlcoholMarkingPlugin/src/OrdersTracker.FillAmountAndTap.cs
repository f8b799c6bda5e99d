/*
 * Keeps the draught-beer record stored in an order's external data in step with the order's items,
 * using one of two variants. FillAmountIfNeed works from keg taps, keg products and a list of
 * amounts. FillTapVersionWithLoadTTK works from the keg menu product infos marked IsUse and hands
 * the per-item work to CreateDraughtBeerDeletedOrderItemsAndExternalData. Both hold syncObject,
 * return early when CanUpdateOrder or the variant's pre-check says there is nothing to do, and
 * then open the current order with TryEditCurrentOrder. Changes are only collected inside that
 * callback and are written afterwards by UpdateOrderExternalDataAmountAndDeletedItems, wrapped in
 * RetryHelper.ExecuteActionSeveralTimesWhileEntityModifiedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public partial class OrdersTracker : IDisposable
    {
        #region FillAmountIfNeed
        /// <summary>
        /// Asks the user for a tap, and for unprinted items also an amount, for each draught-beer
        /// item that has no JSON entry yet, copies changed amounts into existing entries and drops
        /// entries whose item is gone.
        /// </summary>
        private void FillAmountIfNeed(IOrder order)
        {
            // Stays true except between the pre-check and the start of the edit callback, so the
            // catch blocks can tell a failure to open the order editor apart from a real error.
            var showExceptionMessage = true;
            try
            {
                // Reading the external data and writing it back happen inside one lock, so other
                // code holding syncObject cannot interleave with this update.
                lock (syncObject)
                {
                    if (!CanUpdateOrder(order))
                        return;

                    var isOpenChangingOrder = false;
                    OrderBeerInfoJson orderBeerExternalData = null;
                    // New amounts the user picked for unprinted items; they are applied to the
                    // order items during the write.
                    var changedAmountAndOrderItems = new List<(decimal amount, Guid orderItemId)>();
                    // Unprinted items whose tap or amount prompt was cancelled; these items are
                    // removed from the order.
                    var deletedOrderItemsId = new List<Guid>();

                    // Taps, amounts and products are loaded before the editor opens and are only
                    // read inside the callback.
                    var taps = deps.KegTapAndAmountDbOperations.Value.GetAllKegTaps().ToList();
                    // Amounts are sorted ascending by Value before being offered to InputAmount.
                    var amounts = deps.KegTapAndAmountDbOperations.Value.GetAllAmounts().OrderBy(i => i.Value).ToList();
                    var products = deps.KegTapAndAmountDbOperations.Value.GetAllKegAlcoholProducts().ToList();

                    var isNeedUpdateExternalData = false;

                    if (!IsNeedFillExternalData(order, taps, products))
                        return;
                        
                    // From here until the callback runs, an exception means the editor could not
                    // be opened, and it is logged as a warning without being shown.
                    showExceptionMessage = false;
                    
                    deps.Log.Value.Info($"Trying to edit current order for {nameof(FillAmountIfNeed)}");
                    deps.PluginOperations.Value.TryEditCurrentOrder(
                        x =>
                        {
                            // The editor opened, so any later failure is reported to the user
                            // again.
                            showExceptionMessage = true;

                            // The callback receives whichever order is open; if it is not this
                            // order, nothing is collected and the write is skipped below.
                            isOpenChangingOrder = order.Id == x.Item1.Id;
                            if (!isOpenChangingOrder)
                                return;

                            orderBeerExternalData = x.Item1.ReadOrderExternalData<OrderBeerInfoJson>();

                            // Only items that are not deleted and whose product is draught beer
                            // according to the taps and products are processed.
                            foreach (var orderProductItem in x.Item1.Items.OfType<IOrderProductItem>().Where(i =>
                                !i.Deleted
                                && IsNomenclatureDraughtBeer(i.Product.Id, taps, products)
                            ))
                            {
                                // SingleOrDefault throws if two entries share an item id; that
                                // error ends up in the general catch below.
                                var curJsonItem = orderBeerExternalData
                                    .Items
                                    .SingleOrDefault(i =>
                                        i.OrderItemId == orderProductItem.Id);

                                // An item that already has an entry only has its amount synced; no
                                // prompt is shown.
                                if (curJsonItem != null)
                                {
                                    if (curJsonItem.Amount != orderProductItem.Amount)
                                    {
                                        curJsonItem.Amount = orderProductItem.Amount;
                                        isNeedUpdateExternalData = true;
                                    }

                                    continue;
                                }

                                var productTaps = taps.Where(t => t.ProductId == orderProductItem.Product.Id).ToList();

                                // For a printed item the amount is kept and only a tap is asked
                                // for.
                                if (orderProductItem.PrintTime.HasValue)
                                {
                                    var tap = InputTap(x.Item3, productTaps, orderProductItem.Product.Name, orderProductItem.Amount);
                                    if (tap is null)
                                    {
                                        // A printed item is not deleted when the tap prompt is
                                        // cancelled; an error popup is shown and the item is left
                                        // without an entry.
                                        x.Item3.ShowErrorPopup(
                                            string.Format(
                                                UIResources.PrintedOrderProductItemCannotDeletedFormat,
                                                orderProductItem.Product.Name,
                                                orderProductItem.Amount),
                                            null);
                                        continue;
                                    }

                                    orderBeerExternalData.Items.Add(new OrderItemBeerInfoJson(
                                        orderProductItem.Id,
                                        orderProductItem.Product.Id,
                                        tap.CommodityMark,
                                        orderProductItem.Amount));
                                }
                                else
                                {
                                    // An unprinted item needs both a tap and an amount; cancelling
                                    // either prompt queues the item for deletion.
                                    var tap = InputTap(x.Item3, productTaps, orderProductItem.Product.Name, orderProductItem.Amount);
                                    if (tap is null)
                                    {
                                        deletedOrderItemsId.Add(orderProductItem.Id);
                                        continue;
                                    }

                                    var amount = InputAmount(x.Item3, amounts, orderProductItem.Product.Name, orderProductItem.Amount);
                                    if (amount is null)
                                    {
                                        deletedOrderItemsId.Add(orderProductItem.Id);
                                        continue;
                                    }

                                    // The chosen amount goes both to the item and to its entry.
                                    // For example, an item of 1 with 0.5 chosen ends up as 0.5 in
                                    // both places.
                                    changedAmountAndOrderItems.Add((amount.Value, orderProductItem.Id));

                                    orderBeerExternalData.Items.Add(new OrderItemBeerInfoJson(
                                        orderProductItem.Id,
                                        orderProductItem.Product.Id,
                                        tap.CommodityMark,
                                        amount.Value));
                                }

                                // Set for every item that reaches here, that is, every item given
                                // a new entry.
                                isNeedUpdateExternalData = true;
                            }

                            // Entries are removed from a clone while the original is being
                            // enumerated, and the two counts are compared afterwards to detect any
                            // removal.
                            var correctOrderBeerExternalData = (OrderBeerInfoJson)orderBeerExternalData.Clone();

                            // Selects entries whose OrderItemId matches no non-deleted item of any
                            // type in the order.
                            foreach (var orderItemBeerInfoForDeleteDishes in orderBeerExternalData.Items.Where(t =>
                                x.Item1.Items.Where(i => !i.Deleted).All(i => i.Id != t.OrderItemId))
                            )
                            {
                                correctOrderBeerExternalData.Items.Remove(orderItemBeerInfoForDeleteDishes);
                            }

                            if (correctOrderBeerExternalData.Items.Count != orderBeerExternalData.Items.Count)
                            {
                                orderBeerExternalData = correctOrderBeerExternalData;
                                isNeedUpdateExternalData = true;
                            }
                        });

                    // By precedence this reads as: not the open order, or no amount change, no
                    // deletion and no external data change. Either case leaves the order
                    // untouched.
                    if (!isOpenChangingOrder ||
                        !changedAmountAndOrderItems.Any() &&
                        !deletedOrderItemsId.Any() &&
                        !isNeedUpdateExternalData)
                        return;

                    // The last argument is always empty on this path.
                    RetryHelper.ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
                        UpdateOrderExternalDataAmountAndDeletedItems(
                            isNeedUpdateExternalData,
                            orderBeerExternalData,
                            changedAmountAndOrderItems,
                            deletedOrderItemsId, Array.Empty<(Guid, Guid)>()));
                }
            }
            catch (NotSupportedException ex)
            {
                // Raised before the callback ran, so the screen changed while the editor was being
                // opened; this is logged and skipped.
                if (!showExceptionMessage)
                {
                    deps.Log.Value.Warn($"Could not acquire {nameof(deps.PluginOperations.Value.TryEditCurrentOrder)}, {nameof(NotSupportedException)}, front changed the screen status, skipping");
                    return;
                }

                deps.PluginOperations.Value.AddWarningMessage(UIResources.ErrorOrderChangedOnNotSupportedScreen, UIResources.NotificationDraftAlcoholPluginName);
                deps.Log.Value.Error($"Error while OrderChanged FillAmountIfNeed [{order?.Id}] event: {ex.Message}");
            }
            catch (EntityNotFoundException ex)
            {
                // A missing entity is only logged; no message is shown to the user.
                deps.Log.Value.Error($"Error while OrderChanged FillAmountIfNeed [{order?.Id}] event: {ex.Message}");
            }
            catch (Exception ex)
            {
                // Same rule as above: a failure before the callback ran is logged as a warning
                // only, and later failures are shown as an error.
                if (!showExceptionMessage)
                {
                    deps.Log.Value.Warn($"Could not acquire {nameof(deps.PluginOperations.Value.TryEditCurrentOrder)}, front changed the screen status, skipping");
                    return;
                }

                deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorWhileOrderChanged, UIResources.NotificationDraftAlcoholPluginName);
                deps.Log.Value.Error($"Error while OrderChanged FillAmountIfNeed [{order?.Id}] event: {ex.ExceptionMessages()}");
            }
        }

        #endregion

        #region FillTapVersionWithLoadTTK
        /// <summary>
        /// Same framework as FillAmountIfNeed, but the helper decides deletions and entries, and no
        /// amount changes are passed to the write.
        /// </summary>
        private void FillTapVersionWithLoadTTK(IOrder order)
        {
            var showExceptionMessage = true;
            try
            {
                lock (syncObject)
                {
                    if (!CanUpdateOrder(order))
                        return;

                    OrderBeerInfoJsonVersionWithLoadTTK orderBeerExternalData = null;
                    // Starts empty so the check after the callback still works if the callback
                    // never runs or the open order is a different one.
                    IReadOnlyCollection<Guid> deletedOrderItemsId = new List<Guid>();

                    // Only menu product infos marked IsUse take part.
                    var products = deps.KegTapAndAmountDbOperations.Value
                        .GetKegMenuItemProductInfos()
                        .Where(p => p.IsUse)
                        .ToList();

                    var isNeedUpdateExternalData = false;

                    if (!IsNeedFillExternalDataVersionWithLoadTTK(order, products))
                        return;

                    showExceptionMessage = false;

                    deps.Log.Value.Info($"Trying to edit current order for {nameof(FillTapVersionWithLoadTTK)}");
                    deps.PluginOperations.Value.TryEditCurrentOrder(
                        x =>
                        {
                            // Once the callback is running, failures are reported to the user
                            // again.
                            showExceptionMessage = true;

                            // A different open order leaves the defaults in place, and with those
                            // the write below is skipped.
                            if (order.Id != x.Item1.Id)
                                return;

                            (deletedOrderItemsId, orderBeerExternalData, isNeedUpdateExternalData) = CreateDraughtBeerDeletedOrderItemsAndExternalData(x.Item1, x.Item3, products, false);
                        });

                    // There is no separate open-order flag here; the empty deletion list and false
                    // flag left by the defaults are enough to return.
                    if (!deletedOrderItemsId.Any() && !isNeedUpdateExternalData)
                        return;

                    // An empty amount list is passed because this variant never changes item
                    // amounts.
                    RetryHelper.ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
                        UpdateOrderExternalDataAmountAndDeletedItems(
                            isNeedUpdateExternalData,
                            orderBeerExternalData,
                            new List<(decimal amount, Guid orderItemId)>(),
                            deletedOrderItemsId, Array.Empty<(Guid, Guid)>()));
                }
            }
            catch (NotSupportedException ex)
            {
                // A failure before the callback ran means the screen changed while the editor was
                // being opened, so it is logged and skipped.
                if (!showExceptionMessage)
                {
                    deps.Log.Value.Warn($"Could not acquire {nameof(deps.PluginOperations.Value.TryEditCurrentOrder)}, {nameof(NotSupportedException)}, front changed the screen status, skipping");
                    return;
                }

                deps.PluginOperations.Value.AddWarningMessage(UIResources.ErrorOrderChangedOnNotSupportedScreen, UIResources.NotificationDraftAlcoholPluginName);
                deps.Log.Value.Error($"Error while OrderChanged {nameof(FillTapVersionWithLoadTTK)} [{order?.Id}] event: {ex.Message}");
            }
            catch (EntityNotFoundException ex)
            {
                // Only logged; the user sees nothing.
                deps.Log.Value.Error($"Error while OrderChanged {nameof(FillTapVersionWithLoadTTK)} [{order?.Id}] event: {ex.Message}");
            }
            catch (Exception ex)
            {
                // Before the callback ran this is logged as a warning only; after it started, an
                // error message is shown.
                if (!showExceptionMessage)
                {
                    deps.Log.Value.Warn($"Could not acquire {nameof(deps.PluginOperations.Value.TryEditCurrentOrder)}, front changed the screen status, skipping");
                    return;
                }

                deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorWhileOrderChanged, UIResources.NotificationDraftAlcoholPluginName);
                deps.Log.Value.Error($"Error while OrderChanged {nameof(FillTapVersionWithLoadTTK)} [{order?.Id}] event: {ex.ExceptionMessages()}");
            }
        }
        #endregion
    }
}
