/*
 * Keeps an order's draught beer lines in step with the beer entries stored in the order's external
 * data and, when the configuration enables it, replaces the order's rounding discount so each
 * line's sum fits volume × litre price. First every undeleted draught beer line gets an
 * external-data entry, built through the view-manager helper or by matching the line to its keg
 * tap. Then CalculateDiscountsAndUpdateOrderDiscount computes volume, litre price and remainder
 * per line, and those values are written back into the external data. Before each write the order
 * is read again by id, and the write is retried on entity-modified exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.UI;

// ReSharper disable AccessToDisposedClosure

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public partial class OrdersTracker : IDisposable
    {
        /// <summary>
        /// Runs in stages that stop early: sync external data, then, unless calculateDiscount is
        /// false, the order is in Bill status or rounding is off in the config, recalculate the
        /// discount and store the results. A keg-matching error cancels the caller's operation. Any
        /// other failure is shown to the user and logged, and it is not rethrown.
        /// </summary>
        internal void DraughtBeerUpdateExternalDataAndCalculateDiscount(
            IOrder contextOrder,
            IOperationService operationService,
            IViewManager viewManager,
            bool calculateDiscount = true)
        {
            try
            {
                // An order that cannot be updated is left as it is, with no message.
                if (!CanUpdateOrder(contextOrder))
                    return;

                // Only products flagged IsUse count as draught beer. The same list feeds the keg
                // matching and the portion volumes in the discount stage.
                var products = deps.KegTapAndAmountDbOperations.Value.GetKegMenuItemProductInfos()
                    .Where(p => p.IsUse).ToList();

                if (viewManager != null)
                {
                    // The helper, called with true, decides which items to delete and what the
                    // external data should hold. Nothing is written unless there are deletions or
                    // it reports that the data changed.
                    var (deletedOrderItemsId, orderBeerExternalDataFillTap, isNeedUpdateExternalData) =
                        CreateDraughtBeerDeletedOrderItemsAndExternalData(contextOrder, viewManager, products, true);

                    RetryHelper.ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
                    {
                        // Read inside the retry so each attempt works on the current version of
                        // the order.
                        var actualOrder = deps.PluginOperations.Value.GetOrderById(contextOrder.Id);
                        if (deletedOrderItemsId.Any() || isNeedUpdateExternalData)
                            UpdateOrderExternalDataAmountAndDeletedItemsInOperationService(
                                operationService,
                                actualOrder,
                                isNeedUpdateExternalData,
                                orderBeerExternalDataFillTap,
                                Array.Empty<(decimal licencePlate, Guid orderItemId)>(),
                                deletedOrderItemsId,
                                Array.Empty<(Guid GoodsId, Guid NomenclatureId)>());
                    });
                }
                else
                {
                    // Without a view manager the stored entries are extended, not rebuilt. Lines
                    // that already have an entry are skipped below.
                    var beerExternalData = contextOrder.ReadOrderExternalData<OrderBeerInfoJsonVersionWithLoadTTK>();
                    var tapKegItems = deps.KegTapAndAmountDbOperations.Value.GetAllKegTaps().ToList();
                    var haveError = false;
                    var isNeedUpdateExternalData = false;
                    foreach (var orderProductItem in contextOrder.Items.OfType<IOrderProductItem>().Where(i =>
                        !i.Deleted))
                    {
                        var menuItem = GetNomenclatureDraughtBeerOrDefault(orderProductItem, products);
                        if (menuItem == null ||
                            beerExternalData.Items.Any(i => i.OrderItemId == orderProductItem.Id))
                            continue;

                        // A tap matches when it holds the line's product itself, or when a used
                        // product maps this menu item to a raw product and the tap holds that raw
                        // product.
                        var tapKegs = tapKegItems.Where(t =>
                                t.ProductId == orderProductItem.Product.Id ||
                                products.Any(i => i.MenuItemId == orderProductItem.Product.Id &&
                                                  i.RawProductId == t.ProductId))
                            .ToList();

                        // No matching tap, or more than one, is an error. The loop still checks
                        // the remaining lines before the error is raised.
                        if (tapKegs.Count != 1)
                            haveError = true;
                        else
                        {
                            // Sum, volume and litre price start at zero. The discount stage fills
                            // them in.
                            beerExternalData.Items.Add(new OrderItemBeerInfoJsonVersionWithLoadTTK(
                                orderItemId: orderProductItem.Id,
                                productId: orderProductItem.Product.Id,
                                commodityMark: tapKegs[0].CommodityMark,
                                amount: orderProductItem.Amount,
                                resultSum: 0,
                                portionVolume: menuItem.Volume,
                                sizeId: orderProductItem.Size?.Id,
                                volume: 0,
                                literPrice: 0));
                            isNeedUpdateExternalData = true;
                        }
                    }

                    if (haveError)
                    {
                        deps.Log.Value.Error(UIResources.CannotFinishOperationBecauseOfDraughtBeer);
                        deps.PluginOperations.Value.AddErrorMessage(
                            UIResources.CannotFinishOperationBecauseOfDraughtBeer,
                            UIResources.NotificationDraftAlcoholPluginName);

                        // The catch below rethrows this exception, so the caller's operation is
                        // cancelled. Entries added to beerExternalData in the loop are not saved.
                        throw new OperationCanceledException(UIResources.CannotFinishOperationBecauseOfDraughtBeer);
                    }

                    if (isNeedUpdateExternalData)
                    {
                        ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
                        {
                            var actualOrder = deps.PluginOperations.Value.GetOrderById(contextOrder.Id);
                            UpdateOrderExternalDataAmountAndDeletedItemsInOperationService(
                                operationService,
                                actualOrder,
                                isNeedUpdateExternalData,
                                beerExternalData,
                                Array.Empty<(decimal licencePlate, Guid orderItemId)>(),
                                Array.Empty<Guid>(),
                                Array.Empty<(Guid GoodsId, Guid NomenclatureId)>());
                        });
                    }
                }

                if (!calculateDiscount)
                    return;
                //Скидка не нужна, при расчете будет создана новая, а старая удалена
                if (contextOrder.Status == OrderStatus.Bill)
                    return;
                // The rounding discount is applied only when the configuration enables it.
                if (!deps.ConfigService.Value.GetConfig().IsDiscountUseForRounding)
                    return;

                // Read from the stored order so it includes any entries written above.
                var orderBeerExternalData = deps.PluginOperations.Value.GetOrderById(contextOrder.Id)
                    .ReadOrderExternalData<OrderBeerInfoJsonVersionWithLoadTTK>();

                if (!orderBeerExternalData.Items.Any())
                    return;

                var discountAndVolumeAndLiterPrice =
                    CalculateDiscountsAndUpdateOrderDiscount(
                        contextOrder, operationService, products, orderBeerExternalData);

                var order = deps.PluginOperations.Value.GetOrderById(contextOrder.Id);
                foreach (var orderBeerExternalDataItem in orderBeerExternalData.Items)
                {
                    // Single throws when a line has no result or more than one. The generic catch
                    // then reports that exception.
                    var (_, literPrice, volume, allPrice, _) = discountAndVolumeAndLiterPrice.Single(i =>
                        i.Item1.Id == orderBeerExternalDataItem.OrderItemId);
                    var orderItem = order.Items.OfType<IOrderProductItem>().Single(i =>
                        i.Id == orderBeerExternalDataItem.OrderItemId);

                    // A mismatch is only logged. The external data still takes allPrice from the
                    // calculation.
                    if (allPrice != orderItem.ResultSum)
                        deps.Log.Value.Warn(
                            $"In order [{order.Id}] AllPrice from setting discount not equal to ResultSum in orderItem.");

                    orderBeerExternalDataItem.Volume = volume;
                    orderBeerExternalDataItem.LiterPrice = literPrice;
                    orderBeerExternalDataItem.ResultSum = allPrice;
                }

                // The updated entries go onto a freshly read order in an edit session, which is
                // submitted only if it has changes.
                RetryHelper.ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
                {
                    var orderCloned = deps.PluginOperations.Value.GetOrderById(order.Id);
                    var orderEdit = operationService.CreateEditSession();
                    orderCloned.AddOrderExternalData<OrderBeerInfoJsonVersionWithLoadTTK>(orderBeerExternalData,
                        orderEdit);
                    if (orderEdit.HasChanges)
                        operationService.SubmitChanges(orderEdit, operationService.GetCredentials());
                });
            }
            catch (DiscountNotFoundException ex)
            {
                // The order keeps any external-data changes made before the throw. Only the
                // discount step is missing.
                deps.PluginOperations.Value.AddErrorMessage(
                    UIResources.DiscountForRoundingNotSetOrNotFound,
                    UIResources.NotificationDraftAlcoholPluginName);
                deps.Log.Value.Error(
                    $"Error while CalculateDiscountAndUpdateExternalData [{contextOrder?.Id}] event: {ex.ExceptionMessages()}");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, including one from the Single lookups, ends here and is not
                // rethrown.
                deps.PluginOperations.Value.AddErrorMessage(
                    UIResources.ErrorWhileSetDiscountForRounding,
                    UIResources.NotificationDraftAlcoholPluginName);
                deps.Log.Value.Error(
                    $"Error while CalculateDiscountAndUpdateExternalData [{contextOrder?.Id}] event: {ex.ExceptionMessages()}");
            }
        }

        /// <summary>
        /// Replaces the order's rounding discount: the old one is removed and a new one of the
        /// configured type takes from each draught beer line the part of its sum that does not fit
        /// volume × litre price. Returns per line the litre price, volume, sum after rounding and
        /// rounding discount. Throws DiscountNotFoundException when the discount is not set or not
        /// found.
        /// </summary>
        internal IReadOnlyCollection<(IOrderProductItem orderItem, decimal ItemLiterPrice, decimal Volume, decimal ItemAllPrice, decimal DiscountSum)> CalculateDiscountsAndUpdateOrderDiscount(
            IOrder contextOrder,
            IOperationService operationService,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> products,
            OrderBeerInfoJsonVersionWithLoadTTK orderBeerExternalData)
        {
            // A missing id and an id with no discount type are treated the same, as not found.
            var discountForRoundingId = deps.ConfigService.Value.GetConfig().DiscountForRoundingId;
            var discountType = discountForRoundingId.HasValue
                ? deps.PluginOperations.Value.TryGetDiscountTypeById(discountForRoundingId.Value)
                : null;
            if (discountType == null)
                throw new DiscountNotFoundException($"Discount for rounding [{discountForRoundingId}] is not set or not found.");

            var result = new List<(IOrderProductItem orderItem, decimal ItemLiterPrice, decimal Volume, decimal ItemAllPrice, decimal DiscountSum)>();
            // The lambda may run more than once, so each attempt first clears the results of the
            // previous one.
            RetryHelper.ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
            {
                result.Clear();
                var order = deps.PluginOperations.Value.GetOrderById(contextOrder.Id);
                // Only discounts of the configured rounding type count as the old rounding
                // discount and get replaced.
                var oldDiscounts = order.Discounts.Where(d => d.DiscountType.Id == discountType.Id).ToList();
                var discountSums = new Dictionary<IOrderProductItem, decimal>();
                foreach (var orderBeerExternalDataItem in orderBeerExternalData.Items)
                {
                    var orderItem = order.Items.OfType<IOrderProductItem>().Single(i =>
                        i.Id == orderBeerExternalDataItem.OrderItemId);
                    // The old rounding discount is added back, so the line is priced from its sum
                    // before rounding.
                    var positionSum = orderItem.ResultSum + oldDiscounts.Sum(d => d.GetDiscountSumFor(orderItem));
                    // The portion volume comes from the current product setup, with the volume
                    // stored in the entry as the fallback.
                    var portionVolume = GetNomenclatureDraughtBeerOrDefault(orderItem, products)?.Volume ??
                                        orderBeerExternalDataItem.PortionVolume;
                    // The remainder becomes this line's discount. For example, if positionSum is
                    // 105 and the helper returns allPrice 100 and remainder 5, the line gets a
                    // discount of 5.
                    var (volume, literPrice, allPrice, remainder) =
                        BeerPricingHelper.CalculateVolumeSumAndLiterPrice(orderItem.Amount, portionVolume, positionSum);
                    result.Add((orderItem, literPrice, volume, allPrice, remainder));
                    // A line with a zero remainder stays in the result but gets no share of the
                    // new discount.
                    if (remainder != decimal.Zero)
                        discountSums.Add(orderItem, remainder);
                }

                // Deleting the old discount and adding the new one in one session submits both
                // changes together.
                var editSession = operationService.CreateEditSession();
                foreach (var oldDiscount in oldDiscounts)
                    editSession.DeleteDiscount(order, oldDiscount);
                if (discountSums.Any())
                    editSession.AddFlexibleSumDiscount(discountType, discountSums, order);
                if (editSession.HasChanges)
                    operationService.SubmitChanges(editSession, operationService.GetCredentials());
            });

            // Holds the values from the last attempt, the one whose changes were submitted.
            return result;
        }
    }
}
