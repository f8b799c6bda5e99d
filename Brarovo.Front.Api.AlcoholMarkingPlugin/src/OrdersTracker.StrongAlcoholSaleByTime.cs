/*
 * Enforces a time-of-day ban on strong alcohol in orders, and checks whether the draught beer data
 * stored on an order is out of date. When an order changes, CheckStrongAlcoholSaleByTimeInOrder
 * compares its items with the snapshot in orderProductItemsLastChangedState. If strong alcohol was
 * added or changed outside the allowed hours, it offers to delete the unprinted strong alcohol
 * items, and the snapshot is refreshed on every call. CheckStrongAlcoholSaleByTimeBeforePayment
 * blocks payment by throwing OperationCanceledException, and both checks use
 * GetOrderStrongAlcoholProductItems to pick the items. The two IsNeedFill methods report whether
 * stored beer entries no longer match the order's items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public partial class OrdersTracker : IDisposable
    {
        /// <summary>
        /// Runs on order change. The showNotificationSaleByTime field carries across calls: it is
        /// raised only when an item in the current strong alcohol list is new or changed since the
        /// last snapshot, and lowered once the popup is about to show, so unchanged items do not
        /// prompt again on every edit.
        /// </summary>
        private void CheckStrongAlcoholSaleByTimeInOrder([CanBeNull] IOrder order)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                // Leaving early here still runs the finally block, so items added during allowed
                // hours enter the snapshot and are not treated as new once the ban starts.
                if (IsStrongAlcoholSaleAllowed(config, DateTime.Now))
                    return;

                // The check, the popup and the deletion all run under syncObject, so other code
                // locking it cannot interleave with them.
                lock (syncObject)
                {
                    // Assigned inside the edit callback and read after TryEditCurrentOrder
                    // returns; it stays empty if the callback leaves early or the user answers No.
                    var deleteOrderItemsId = new List<Guid>();
                    var currentTime = DateTime.Now;

                    if (!CanUpdateOrderStrongAlcohol(order))
                        return;

                    // Materialized once so the popup text, the deletion list and the printed-item
                    // notice all use the same items; items marked Deleted are not excluded here.
                    var strongAlcoholProductItems = GetOrderStrongAlcoholProductItems(order).ToList();

                    if (!strongAlcoholProductItems.Any())
                        return;

                    deps.PluginOperations.Value.TryEditCurrentOrder((x) =>
                    {
                        // The callback acts only when the order being edited is the one that
                        // raised the change.
                        if (order.Id != x.Item1.Id)
                            return;

                        // The comparison is against the snapshot saved at the end of the previous
                        // call, not against the order's state when this call began.
                        var addedProductItems = FindAddedOrChangedProducts(x.Item1.Items.OfType<IOrderProductItem>().ToList(), orderProductItemsLastChangedState);

                        if (strongAlcoholProductItems.Any(strongAlcoholProductItem => addedProductItems.Any(orderProductItem => orderProductItem.Id == strongAlcoholProductItem.Id)))
                            showNotificationSaleByTime = true;

                        if (!showNotificationSaleByTime)
                        {
                            deps.Log.Value.Info($"Notification by time interval is already shown for order number: #{x.Item1.Number}, no need to show again!");
                            return;
                        }

                        // Cleared before the popup, so answering No still suppresses further
                        // prompts until another strong alcohol item is added or changed.
                        showNotificationSaleByTime = false;

                        var saleTimeInterval = config.GetAllowedTimeSpanWeekSalesStrongAlcohol();

                        deps.Log.Value.Info($"Strong alcohol sale is banned by time interval. Sale time: {saleTimeInterval[currentTime.DayOfWeek].Start:hh\\:mm} to {saleTimeInterval[currentTime.DayOfWeek].End:hh\\:mm}.");

                        // The resource is used as a format string whose first placeholder receives
                        // the comma-joined product names; a null resource falls back to an empty
                        // format.
                        var messageToDisplay = string.Format(UIResources.DeleteAllStrongAlcoholProducts ?? "", string.Join(", ", strongAlcoholProductItems.Select(orderProductItem => orderProductItem.Product.Name)));
                        var strongAlcoholSaleTimeMessage = config.GetStrongAlcoholSaleBannedByTimeMessage(currentTime);
                        var isNeedToDeleteItems = x.Item3.ShowYesNoPopup(UIResources.SaleByTime, strongAlcoholSaleTimeMessage + messageToDisplay, UIResources.Yes, UIResources.No);

                        if (!isNeedToDeleteItems)
                            return;

                        // Only items without a PrintTime are queued for deletion; printed items
                        // stay in the order and are only named in a separate notice.
                        deleteOrderItemsId = strongAlcoholProductItems
                            .Where(orderProductItem => !orderProductItem.PrintTime.HasValue)
                            .Select(orderProductItem => orderProductItem.Id)
                            .ToList();

                        var printedOrderProductItems = strongAlcoholProductItems
                                .Where(orderProductItem => orderProductItem.PrintTime.HasValue)
                                .ToList();

                        if (printedOrderProductItems.Any())
                        {
                            x.Item3.ShowOkPopup(
                                UIResources.Message,
                                string.Format(UIResources.DeletePrintedOrderItems, string.Join(", ", printedOrderProductItems.Select(orderProductItem => orderProductItem.Product.Name))));
                        }
                    });

                    // Deletion happens after the edit callback but still under the lock. It is
                    // retried by RetryHelper while the entity reports a concurrent modification.
                    if (deleteOrderItemsId.Any())
                    {
                        RetryHelper.ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
                        {
                            // Only the deleted-item ids are passed; the amount list and the other
                            // update list are empty.
                            UpdateOrderExternalDataAmountAndDeletedItems<object>(false, null, Array.Empty<(decimal, Guid)>(), deleteOrderItemsId, Array.Empty<(Guid, Guid)>());
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are reported to the user and logged, not rethrown, so the order-change
                // handling continues.
                deps.PluginOperations.Value.AddErrorMessage(
                    UIResources.ErrorWhileOrderChanged,
                    UIResources.NotificationStrongAlcoholPluginName);

                deps.Log.Value.Error($"Error while OrderChanged CheckStrongAlcoholSaleByTimeInOrder [{order?.Id}] event: {ex.ExceptionMessages()}");
            }
            finally 
            {
                // Runs on every exit path, including the early returns, so the next call compares
                // against the order as it stands now; a null order sets the snapshot to null.
                orderProductItemsLastChangedState = order?.Items.OfType<IOrderProductItem>().ToList();
            }
        }

        /// <summary>
        /// Called before payment; throwing OperationCanceledException is how this method stops the
        /// payment.
        /// </summary>
        internal void CheckStrongAlcoholSaleByTimeBeforePayment(IViewManager vm, [CanBeNull] IOrder order)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                if (!config.IsNeedStrongAlcoholSaleByTimeControl)
                    return;

                var currentTime = DateTime.Now;

                // Unlike the order-change check, items marked Deleted are ignored here, so an
                // order whose strong alcohol items are all deleted can still be paid.
                if (!GetOrderStrongAlcoholProductItems(order)
                    .Where(x => !x.Deleted)
                    .ToList()
                    .Any()
                    || config.IsStrongAlcoholSaleInterval(currentTime))
                {
                    return;
                }

                var strongAlcoholSaleTimeMessage = config.GetStrongAlcoholSaleBannedByTimeMessage(currentTime);
                var saleTimeInterval = config.GetAllowedTimeSpanWeekSalesStrongAlcohol();

                deps.Log.Value.Info($"Payment procedure is blocked due to sale time interval: {saleTimeInterval[currentTime.DayOfWeek].Start:hh\\:mm} to {saleTimeInterval[currentTime.DayOfWeek].End:hh\\:mm}.");

                vm.ShowOkPopup(
                    UIResources.SaleByTime,
                    strongAlcoholSaleTimeMessage);

                // Thrown on purpose; the first catch logs it and rethrows it unchanged.
                throw new OperationCanceledException(strongAlcoholSaleTimeMessage);
            }
            catch (OperationCanceledException ex)
            {
                deps.Log.Value.Error($"Error while CheckStrongAlcoholSaleByTimeBeforePayment [{order?.Id}] event: {ex.ExceptionMessages()}");
                throw;
            }
            catch (Exception ex)
            {
                deps.PluginOperations.Value.AddErrorMessage(
                    UIResources.ErrorInExecutingStrongAlcoholOperation,
                    UIResources.NotificationStrongAlcoholPluginName);

                deps.Log.Value.Error($"Error while CheckStrongAlcoholSaleByTimeBeforePayment [{order?.Id}] event: {ex.ExceptionMessages()}");

                // Any other failure is turned into a cancellation as well, so an error in the
                // check blocks payment rather than letting it through.
                throw new OperationCanceledException(ex.Message);
            }
        }

        /// <summary>
        /// The config and database queries run at call time, but the item filter is deferred: it
        /// runs each time the result is enumerated, over order.Items as they are then.
        /// </summary>
        internal IEnumerable<IOrderProductItem> GetOrderStrongAlcoholProductItems(IOrder order)
        {
            var config = deps.ConfigService.Value.GetConfig();

            var strongAlcoholMenuItems = deps.OpenForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos()
                .Where(menuProductInfo => menuProductInfo.IsUse)
                .ToList();

            var cocktailLiquorProducts = new List<IMenuItemProductInfoEntityItem>();

            // When cocktails are sold by tech card, cocktail liquors count as strong alcohol too.
            // They join strongAlcoholMenuItems and are also kept in their own list for
            // GetNomenclaturesCocktailLiquor.
            if (config.IsCocktailsByTechCard)
            {
                cocktailLiquorProducts = deps.OpenForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos()
                    .Where(menuProductInfo => menuProductInfo.IsUse)
                    .ToList();

                strongAlcoholMenuItems.AddRange(cocktailLiquorProducts);
            }

            // An item qualifies if either lookup matches; with the tech card option off the
            // cocktail list is empty, so only the first lookup can match.
            return order.Items.OfType<IOrderProductItem>()
                .Where(orderProductItem => GetNomenclatureStrongAlcoholOrDefault(orderProductItem, strongAlcoholMenuItems) != null ||
                    GetNomenclaturesCocktailLiquor(orderProductItem, cocktailLiquorProducts).Any());
        }

        /// <summary>
        /// True when stored beer data lacks an item, has a different amount, or keeps an entry for
        /// an item no longer in the order. Two stored entries with one OrderItemId make SingleOrDefault
        /// throw.
        /// </summary>
        internal bool IsNeedFillExternalData(IOrder order, IReadOnlyCollection<ITapKegEntityItem> taps, IReadOnlyCollection<IKegAlcoholProductEntityItem> products)
        {
            // Here an item counts as beer if it matches a draught beer nomenclature or a tap keg.
            var orderBeerInfo = order.ReadOrderExternalData<OrderBeerInfoJsonVersionWithLoadTTK>();

            foreach (IOrderProductItem orderProductItem in order.Items.OfType<IOrderProductItem>().Where(
                orderProductItem => GetNomenclatureDraughtBeerOrDefault(orderProductItem, products) != null ||
                    GetTapKegOrDefault(orderProductItem, taps) != null))
            {
                var orderItemInfo = orderBeerInfo.Items.SingleOrDefault(itemInfo => itemInfo.OrderItemId == orderProductItem.Id);

                if (orderItemInfo == null)
                    return true;

                if (orderItemInfo.Amount != orderProductItem.Amount)
                    return true;
            }

            // Example: stored entries for items B and C, and the order holds product items A and B
            // with B's amount unchanged. The loop passes, but C matches no product item, so the
            // result is true.
            return orderBeerInfo.Items.Any(orderItemInfo => !order.Items.Any(orderItem => orderItem is IOrderProductItem && orderItem.Id == orderItemInfo.OrderItemId));
        }

        /// <summary>
        /// Runs the same checks as IsNeedFillExternalData, but beer is recognised only through menu
        /// item product infos. A stored portion volume that differs from the nomenclature's Volume
        /// also counts as stale.
        /// </summary>
        internal bool IsNeedFillExternalDataVersionWithLoadTTK(IOrder order, IReadOnlyCollection<IMenuItemProductInfoEntityItem> products)
        {
            var orderBeerInfo = order.ReadOrderExternalData<OrderBeerInfoJsonVersionWithLoadTTK>();

            foreach (IOrderProductItem orderProductItem in order.Items.OfType<IOrderProductItem>().Where(
                orderProductItem => GetNomenclatureDraughtBeerOrDefault(orderProductItem, products) != null))
            {
                var orderItemInfo = orderBeerInfo.Items.SingleOrDefault(itemInfo => itemInfo.OrderItemId == orderProductItem.Id);

                if (orderItemInfo == null)
                    return true;

                if (orderItemInfo.Amount != orderProductItem.Amount ||
                    orderItemInfo.PortionVolume != GetNomenclatureDraughtBeerOrDefault(orderProductItem, products).Volume)
                {
                    return true;
                }
            }

            // Any stored entry whose OrderItemId matches no product item in the order also means
            // the data needs refilling.
            return orderBeerInfo.Items.Any(orderItemInfo => !order.Items.Any(orderItem => orderItem is IOrderProductItem && orderItem.Id == orderItemInfo.OrderItemId));
        }
    }
}
