/*
 * Keeps alcohol-marking data in an open order in step with the order and with the POS screens.
 * OrderChanged and ScreenChanged are the entry points, and each reads the current config to choose
 * which fill routines run for draught beer, packed beer, common marks and strong alcohol. They
 * share the currentScreen field: OrderChanged only reads it, while ScreenChanged compares it with
 * the new screen before overwriting it. FillAmountIfNeed asks the cashier for a tap and a portion
 * for draught beer items that have no external-data record, then writes amounts, deletions and
 * external data back through a retry helper. DraughtBeerUpdateExternalDataAndCalculateDiscount
 * deletes or updates draught beer items through a given operation service and, when rounding
 * discounts are on, stores each item's volume, liter price and result sum. Both routines log
 * errors and show them as notifications instead of propagating them, except that the discount
 * routine rethrows OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.ShtrihM;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Services;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Utm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.DataExchange;
using Brarovo.Front.Api.AlcoholMarkingPlugin.DiscountCalculatorInternal;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontApi;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Logging;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Managers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.PackedBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.StrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Services.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Services.Utm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Services.Utm.Entities.v3;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utility;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utility.Authentication;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.GroupBalanceEdit;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.ReceiptPrinting;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.UI.Mode;
using Brarovo.Front.Api.Utils;
using ITapKegEntityItem = Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.ITapKegEntityItem;
using UIResources = Brarovo.Front.Api.AlcoholMarkingPlugin.Localization.UIResources;

using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Screens;
using Brarovo.Front.Api.Editors;
using Brarovo.Front.Api.Printing;
using BtnContentAlignment = Brarovo.Front.Api.UI.BtnContentAlignment;
using MessageBoxButton = Brarovo.Front.Api.UI.MessageBoxButton;
using MessageBoxImage = Brarovo.Front.Api.UI.MessageBoxImage;
using MessageBoxResult = Brarovo.Front.Api.UI.MessageBoxResult;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public partial class OrdersTracker : IDisposable
    {
        /// <summary>
        /// Handles a change of an order entity, running the same fills as ScreenChanged plus a
        /// strong alcohol volume check with the OrderChanged scenario.
        /// </summary>
        private void OrderChanged(EntityChangedEventArgs<IOrder> e)
        {
            // не реагируем в любых других экранах, кроме меню, даже в оплате
            if (!(currentScreen is IOrderEditScreen))
                return;

            // Any change to the order while it is being edited withdraws partial-return
            // permission; ScreenChanged sets it back to true when a non-edit screen is shown.
            isAllowedPartialReturn = false;

            // Config is read once per event, so every branch below sees the same settings.
            var config = configService.Value.GetConfig();

            // заполнение разливного пива по изменению заказа
            if (config.IsUseDraughtBeer)
            {
                // The two draught beer modes are exclusive: the TTK-loading variant replaces
                // FillAmountIfNeed entirely.
                if (config.UseVersionWithLoadTTK)
                {
                    FillTapVersionWithLoadTTK(e.Entity);
                }
                else
                {
                    FillAmountIfNeed(e.Entity);
                }
            }

            // заполнение пива упакованного по изменению заказа
            if (config.IsUsePackedBeer)
            {
                // The same routine serves packed beer (true) and common marks (false); both can
                // run for one order when both settings are on.
                FillGtinOnOrderChanged(e.Entity, true);
            }

            // заполнение маркой по изменению заказа
            if (config.IsUseCommonMark)
            {
                FillGtinOnOrderChanged(e.Entity, false);
            }

            // Валидация объема крепкого алкоголя при изменении заказа
            if (config.IsUseStrongAlcohol)
            {
                // The sale-by-time check runs before volume validation, and both receive the
                // changed entity itself rather than a re-read order.
                CheckStrongAlcoholSaleByTimeInOrder(e.Entity);
                volumeValidator.HandleInsufficientVolume(e.Entity, null, ValidationScenario.OrderChanged, config);
            }
        }

        /// <summary>
        /// Runs volume validation for the order being left or entered, then records the new screen
        /// and refills marking data when an order edit screen is shown.
        /// </summary>
        private void ScreenChanged(IScreen screen)
        {
            var config = configService.Value.GetConfig();

            // Moving between the edit and pay screens of an order counts as neither exit nor open:
            // edit to pay fails all three conditions, and so does pay to edit. Only the first
            // matching branch runs, so edit to another edit screen validates the old order as
            // OrderExit and skips OrderOpen for the new one.
            if (currentScreen is IOrderEditScreen currentOrderEditScreen && !(screen is IOrderPayScreen))
            {
                volumeValidator.HandleInsufficientVolume(currentOrderEditScreen.Order, null,
                    ValidationScenario.OrderExit, config);
            }
            else if (currentScreen is IOrderPayScreen currentOrderPayScreen && !(screen is IOrderEditScreen))
            {
                volumeValidator.HandleInsufficientVolume(currentOrderPayScreen.Order, null,
                    ValidationScenario.OrderExit, config);
            }
            else if (screen is IOrderEditScreen nextOrderEditScreen && !(currentScreen is IOrderPayScreen))
            {
                volumeValidator.HandleInsufficientVolume(nextOrderEditScreen.Order, null,
                    ValidationScenario.OrderOpen, config);
            }

            // Must come after the comparisons above, which depend on the previous screen value.
            currentScreen = screen;

            // Each screen switch re-arms the sale-by-time notification so it can be shown again.
            showNotificationSaleByTime = true;

            var orderEditScreen = screen as IOrderEditScreen;

            // Leaving order editing re-enables partial return and skips all fills.
            if (orderEditScreen == null)
            {
                isAllowedPartialReturn = true;
                return;
            }

            // A returned order keeps whatever partial-return permission it had when its edit
            // screen opens.
            if (!isOrderReturned)
            {
                isAllowedPartialReturn = false;
            }

            if (config.IsUseDraughtBeer)
            {
                if (config.UseVersionWithLoadTTK)
                {
                    FillTapVersionWithLoadTTK(orderEditScreen.Order);
                }
                else
                {
                    FillAmountIfNeed(orderEditScreen.Order);
                }
            }

            if (config.IsUsePackedBeer)
            {
                FillGtinOnOrderChanged(orderEditScreen.Order, true);
            }

            if (config.IsUseCommonMark)
            {
                FillGtinOnOrderChanged(orderEditScreen.Order, false);
            }

            // Unlike OrderChanged, no volume validation here; entering an edit screen was already
            // validated as OrderOpen above, unless it came from the pay screen.
            if (config.IsUseStrongAlcohol)
            {
                CheckStrongAlcoholSaleByTimeInOrder(orderEditScreen.Order);
            }
        }

        /// <summary>
        /// заполнить разливное пиво данными из внешних данных директной модели заказа
        /// обновить информацию по скидке для округления в внешних данных заказа
        /// </summary>
        private void DraughtBeerUpdateExternalDataAndCalculateDiscount(IOrder contextOrder, IOperationService operationService,
            IViewManager viewManager)
        {
            // The first block runs only when a view manager is given; the discount block runs
            // whenever rounding discounts are enabled.
            try
            {
                if (!CanUpdateOrder(contextOrder))
                {
                    return;
                }

                IReadOnlyCollection<IMenuItemProductInfoEntityItem> kegMenuItemProductInfos = null;

                // делаем проверку только на открытых заказах
                if (viewManager != null)
                {
                    // Only products marked IsUse take part; the list is kept for reuse by the
                    // discount step below.
                    kegMenuItemProductInfos = kegTapAndAmountDbOperations.Value.GetKegMenuItemProductInfos()
                        .Where(p => p.IsUse).ToList();

                    // The final argument true is passed to the same builder used by other draught
                    // beer paths; its results drive the conditional update below.
                    var (deletedOrderItemsId, orderBeerExternalDataFillTap, isNeedUpdateExternalData) =
                        CreateDraughtBeerDeletedOrderItemsAndExternalData(contextOrder, viewManager,
                            kegMenuItemProductInfos, true);

                    ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
                    {
                        // The order is re-read inside the retry lambda so each attempt works on
                        // the latest version after an entity-modified failure.
                        var order = PluginContext.Operations.GetOrderById(contextOrder.Id);
                        if (deletedOrderItemsId.Any() || isNeedUpdateExternalData)
                        {
                            // No amount changes or replacement pairs are sent here, only deletions
                            // and external data.
                            UpdateOrderExternalDataAmountAndDeletedItemsInOperationService(operationService, order,
                                isNeedUpdateExternalData,
                                orderBeerExternalDataFillTap,
                                Array.Empty<(decimal, Guid)>(), deletedOrderItemsId, Array.Empty<(Guid, Guid)>());
                        }
                    });
                }

                // Если настройка выключена, то не заполняем
                if (!configService.Value.GetConfig().IsDiscountUseForRounding)
                {
                    // The item deletion above has already been submitted even when this setting is
                    // off.
                    return;
                }

                // Re-read after the possible deletion so the external data reflects the submitted
                // state.
                var orderBeerExternalData = PluginContext.Operations.GetOrderById(contextOrder.Id)
                    .ReadOrderExternalData<OrderBeerInfoJsonVersionWithLoadTTK>();

                // Если пива нет в заказе
                if (!orderBeerExternalData.Items.Any())
                {
                    return;
                }

                // Loaded here only when viewManager was null and the first block skipped loading.
                kegMenuItemProductInfos ??= kegTapAndAmountDbOperations.Value.GetKegMenuItemProductInfos()
                    .Where(p => p.IsUse).ToList();

                var calculatedOrderItemDiscounts = CalculateDiscountsAndUpdateOrderDiscount(contextOrder, operationService,
                    kegMenuItemProductInfos, orderBeerExternalData);

                // Fetched again because calculating discounts may have changed the order's sums.
                var actualOrder = PluginContext.Operations.GetOrderById(contextOrder.Id);

                foreach (var orderBeerExternalDataItem in orderBeerExternalData.Items)
                {
                    // Single throws when an external-data item has no or several calculated
                    // discounts; that lands in the general catch and shows the rounding error
                    // message.
                    var orderItemDiscount = calculatedOrderItemDiscounts.Single(i => i.orderItem.Id == orderBeerExternalDataItem.OrderItemId);

                    var actualOrderProductItem = actualOrder.Items.OfType<IOrderProductItem>().Single(i => i.Id == orderBeerExternalDataItem.OrderItemId);
                    // A mismatch is only logged; the calculated value still overwrites ResultSum
                    // below.
                    if (orderItemDiscount.ItemAllPrice != actualOrderProductItem.ResultSum)
                    {
                        log.Value.Warn($"In order [{actualOrder.Id}] AllPrice from setting discount not equal to ResultSum in orderItem.");
                    }

                    // These three values are copied from the discount calculation, not from the
                    // order item.
                    orderBeerExternalDataItem.Volume = orderItemDiscount.Volume;
                    orderBeerExternalDataItem.LiterPrice = orderItemDiscount.ItemLiterPrice;
                    orderBeerExternalDataItem.ResultSum = orderItemDiscount.ItemAllPrice;
                }

                ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
                {
                    var order = PluginContext.Operations.GetOrderById(actualOrder.Id);
                    // Submitted only when adding the external data actually changed something,
                    // avoiding an empty submit.
                    var editSession = operationService.CreateEditSession();
                    order.AddOrderExternalData(orderBeerExternalData, editSession);
                    if (editSession.HasChanges)
                    {
                        operationService.SubmitChanges(editSession, operationService.GetCredentials());
                    }
                });
            }
            catch (DiscountNotFoundException e)
            {
                // A missing rounding discount gets its own message so the cashier can tell it
                // apart from other failures.
                PluginContext.Operations.AddErrorMessage(UIResources.DiscountForRoundingNotSetOrNotFound,
                    UIResources.NotificationDraftAlcoholPluginName);
                log.Value.Error(
                    $"Error while CalculateDiscountAndUpdateExternalData [{contextOrder?.Id}] event: {e.ExceptionMessages()}");
            }
            catch (OperationCanceledException)
            {
                // Cancellation is let through instead of being reported as a rounding error.
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage(UIResources.ErrorWhileSetDiscountForRounding,
                    UIResources.NotificationDraftAlcoholPluginName);
                log.Value.Error(
                    $"Error while CalculateDiscountAndUpdateExternalData [{contextOrder?.Id}] event: {e.ExceptionMessages()}");
            }
        }

        /// <summary>
        /// Обновление внешних данных до единообразия с кранами разливного пива
        /// </summary>
        private void FillAmountIfNeed(IOrder order)
        {
            try
            {
                // Serializes fills triggered by OrderChanged and ScreenChanged; the lock is
                // released if an exception escapes.
                lock (syncObject)
                {
                    if (!CanUpdateOrder(order))
                    {
                        return;
                    }

                    var isNeedUpdateExternalData = false;

                    OrderBeerInfoJson orderBeerExternalData = null;

                    // Amount changes are collected as (amount, order item id) pairs for the final
                    // update.
                    var changedAmountAndOrderItems = new List<(decimal, Guid)>();
                    var deletedOrderItemsId = new List<Guid>();

                    // Заполняем кеги из базы
                    var taps = kegTapAndAmountDbOperations.Value.GetAllKegTaps().ToList();

                    // Заполняем граммовки бутылок из базы
                    var amounts = kegTapAndAmountDbOperations
                        .Value
                        .GetAllAmounts()
                        .OrderBy(i => i.Value)
                        .ToList();

                    // Taps, amounts and products are loaded once and reused for every item in the
                    // callback.
                    var products = kegTapAndAmountDbOperations.Value.GetAllKegAlcoholProducts().ToList();

                    // Set inside the callback; stays false if the open order is another one, which
                    // stops any write below.
                    var isOpenChangingOrder = false;

                    // Cheap precheck so the edit callback and its prompts are skipped when nothing
                    // needs filling.
                    if (!IsNeedFillExternalData(order, taps, products))
                    {
                        return;
                    }

                    // костыль для перезагрузки кешированного заказа, получая заказ из 
                    // singleton, т.к. order создается до редактирования как оригинальный контекст,
                    // которое кешируется и после редактирования сравнивает состояние и понимает нужно
                    // или нет обновление заказа
                    PluginContext.Operations.TryEditCurrentOrder(x =>
                    {
                        // Only the order currently open for editing is processed; events for other
                        // orders do nothing.
                        isOpenChangingOrder = order.Id == x.order.Id;

                        if (!isOpenChangingOrder)
                        {
                            return;
                        }

                        // Read from the callback's order, not the argument, so the data matches
                        // the edited state.
                        orderBeerExternalData = x.order.ReadOrderExternalData<OrderBeerInfoJson>();

                        // Deleted items and non-draught products are skipped.
                        var productsInOrder = x.order.Items.OfType<IOrderProductItem>().Where(i =>
                            !i.Deleted && IsNomenclatureDraughtBeer(i.Product.Id, taps, products));

                        foreach (var orderProductItem in productsInOrder)
                        {
                            var itemBeerInfo =
                                orderBeerExternalData.Items.SingleOrDefault(i => i.OrderItemId == orderProductItem.Id);

                            if (itemBeerInfo != null)
                            {
                                // Existing records only track the item's amount; tap and mark stay
                                // as first chosen.
                                if (itemBeerInfo.Amount != orderProductItem.Amount)
                                {
                                    itemBeerInfo.Amount = orderProductItem.Amount;
                                    isNeedUpdateExternalData = true;
                                }
                            }
                            else
                            {
                                // Offers only taps whose product matches this item; taps with no
                                // product are excluded.
                                var tapsFilteredByProduct = taps.Where(t =>
                                    t.ProductId != null &&
                                    t.ProductId == orderProductItem.Product.Id).ToList();
                                // A printed item cannot be removed, so cancelling the tap choice
                                // only warns and leaves the item without a record.
                                if (orderProductItem.PrintTime != null)
                                {
                                    var selectedTap = InputTap(x.operation, tapsFilteredByProduct, orderProductItem.Product.Name,
                                        orderProductItem.Amount);
                                    if (selectedTap == null)
                                    {
                                        x.operation.ShowErrorPopup(string.Format(UIResources.PrintedOrderProductItemCannotDeletedFormat,
                                            orderProductItem.Product.Name, orderProductItem.Amount));
                                        continue;
                                    }

                                    // Printed items keep their existing amount; no portion prompt
                                    // is shown.
                                    orderBeerExternalData.Items.Add(new OrderItemBeerInfoJson(orderProductItem.Id,
                                        orderProductItem.Product.Id, selectedTap.CommodityMark, orderProductItem.Amount));
                                }
                                else
                                {
                                    // For an unprinted item, cancelling either prompt marks it for
                                    // deletion instead of leaving unmarked beer in the order.
                                    var selectedTap = InputTap(x.operation, tapsFilteredByProduct, orderProductItem.Product.Name,
                                        orderProductItem.Amount);
                                    if (selectedTap == null)
                                    {
                                        // отмена, удаляем из заказа
                                        deletedOrderItemsId.Add(orderProductItem.Id);
                                        continue;
                                    }

                                    // Amounts are offered sorted ascending by value, as loaded
                                    // above.
                                    var selectedAmount = InputAmount(x.operation, amounts, orderProductItem.Product.Name,
                                        orderProductItem.Amount);
                                    if (selectedAmount == null)
                                    {
                                        deletedOrderItemsId.Add(orderProductItem.Id);
                                        continue;
                                    }

                                    // The chosen portion replaces the item's amount, e.g. an item
                                    // entered as 1 with a chosen 0.5 is sent as 0.5.
                                    changedAmountAndOrderItems.Add((selectedAmount.Value, orderProductItem.Id));

                                    orderBeerExternalData.Items.Add(new OrderItemBeerInfoJson(orderProductItem.Id,
                                        orderProductItem.Product.Id, selectedTap.CommodityMark, selectedAmount.Value));
                                }

                                // Reached only when a new record was added; cancelled items
                                // continued earlier.
                                isNeedUpdateExternalData = true;
                            }
                        }

                        // Iterates the original while removing from a clone, so the collection
                        // being enumerated is not modified.
                        var orderBeerExternalDataFix = (OrderBeerInfoJson) orderBeerExternalData.Clone();
                        // Selects records whose order item id matches no non-deleted item in the
                        // order.
                        foreach (var x1 in orderBeerExternalData.Items.Where(t =>
                            x.order.Items.Where(i => !i.Deleted).All(i => i.Id != t.OrderItemId)))
                        {
                            orderBeerExternalDataFix.Items.Remove(x1);
                        }

                        // Stale records found, so the cleaned copy becomes the data to save.
                        if (orderBeerExternalDataFix.Items.Count !=
                            orderBeerExternalData.Items.Count)
                        {
                            orderBeerExternalData = orderBeerExternalDataFix;
                            isNeedUpdateExternalData = true;
                        }
                    });

                    // Nothing is written unless the open order matched and at least one amount,
                    // deletion or external-data change was collected.
                    if (!isOpenChangingOrder || (!changedAmountAndOrderItems.Any() &&
                                                 !deletedOrderItemsId.Any() && !isNeedUpdateExternalData))
                    {
                        return;
                    }

                    ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
                    {
                        // Passes empty replacement pairs and null for the last argument; only
                        // amounts, deletions and external data are updated.
                        UpdateOrderExternalDataAmountAndDeletedItems(
                            isNeedUpdateExternalData, orderBeerExternalData,
                            changedAmountAndOrderItems, deletedOrderItemsId, Array.Empty<(Guid, Guid)>(), null);
                    });
                }
            }
            catch (NotSupportedException e)
            {
                // Shown as a warning, not an error, when the order changed on a screen that does
                // not support editing it.
                PluginContext.Operations.AddWarningMessage(UIResources.ErrorOrderChangedOnNotSupportedScreen,
                    UIResources.NotificationDraftAlcoholPluginName);
                log.Value.Error(
                    $"Error while OrderChanged FillAmountIfNeed [{order?.Id}] event: {e.Message}");
            }
            catch (EntityNotFoundException e)
            {
                // A vanished order is only logged, with no notification to the cashier.
                log.Value.Error(
                    $"Error while OrderChanged FillAmountIfNeed [{order?.Id}] event: {e.Message}");
            }
            catch (Exception e)
            {
                // Any other failure, including cancellation, is caught here and reported as a
                // generic order-change error.
                PluginContext.Operations.AddErrorMessage(UIResources.ErrorWhileOrderChanged,
                    UIResources.NotificationDraftAlcoholPluginName);
                log.Value.Error(
                    $"Error while OrderChanged FillAmountIfNeed [{order?.Id}] event: {e.ExceptionMessages()}");
            }
        }
    }
}
