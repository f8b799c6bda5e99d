/*
 * Fills and checks the per-order alcohol data kept in order external data, and enforces the
 * sale-time window for strong alcohol. The two time checks read the config and find strong alcohol
 * items through GetOrderStrongAlcoholProductItems. During order changes, unprinted items are
 * removed from the order; before payment, payment is cancelled by throwing
 * OperationCanceledException. The IsNeedFill predicates compare stored records with the current
 * order items and return true at the first missing, changed or incomplete record, so the caller
 * knows to rewrite the data. The in-order check holds syncObject while it edits and deletes, and
 * refreshes orderProductItemsLastChangedState at its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.StrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Object = System.Object;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public partial class OrdersTracker : IDisposable
    {
        // Метод используется в моменты, когда создаётся экземпляр крепкого алкоголя и добавляется в заказ. На момент создания продукта лучше заполнить сразу все необходимые поля.
        // В случае с формой выбора пользователем видов продуктов, мы не знаем заранее, сколько и каких продуктов останется после фильтрации по пользовательскому выбору.
        // Поэтому вынесли заполнение полей экземпляра крепкого алкоголя в этот метод, чтобы там заполнить все поля в зависимости от того, что выберет пользователь.
        private void SetOrderItemStrongAlcoholInfoJson(List<ExciseEanVolume> exciseEanVolumeData,
            IMenuItemProductInfoEntityItem nomenclatureStrongAlcohol, IOrderProductItem orderProductItem,
            OrderStrongAlcoholInfoJson orderStrongAlcoholExternalData)
        {
            // Builds one record per call from the order item and its nomenclature, taking size and
            // amount through IOrderCookingItem, so the order item must also implement that
            // interface. The record is appended, not merged, so a second call for the same item
            // adds a second record.
            orderStrongAlcoholExternalData.Items.Add(
                new OrderItemStrongAlcoholInfoJson(orderProductItem.Id,
                    nomenclatureStrongAlcohol.RawProductId, nomenclatureStrongAlcohol.MenuItemId,
                    exciseEanVolumeData, ((IOrderCookingItem) orderProductItem).Size?.Id,
                    ((IOrderCookingItem) orderProductItem).Amount)
            );
        }

        /// <summary>
        /// Проверяет есть ли необходимый остаток, который нужно вычитать на стороне front.
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="volume"></param>
        /// <param name="isCocktailsVolume"></param>
        /// <returns></returns>
        private bool IsValidDataToAddStrongAlcohol(Guid productId, decimal volume, bool isCocktailsVolume)
        {
            // The opened-date lookup comes first, so a product with no opened bottle is rejected
            // before any volume is asked for; both queries pass null as the second argument.
            var productCachedData =
                openForBottlingDbOperations.Value.GetExciseStampOpenedDate(productId, null, isCocktailsVolume);

            // Short-circuit: IsEnoughVolume is called only when an opened date exists, and both
            // must hold for true.
            return productCachedData.HasValue &&
                   openForBottlingDbOperations.Value.IsEnoughVolume(productId, null, volume, isCocktailsVolume);
        }

        /// <summary>
        /// Помещает или удаляет продукты в заказе с запрещённой продажей по реквизиту "Время продажи"
        /// </summary>
        /// <param name="order"></param>
        private void CheckStrongAlcoholSaleByTimeInOrder(IOrder order)
        {
            try
            {
                var config = configService.Value.GetConfig(); 

                // With control switched off the method returns before taking the lock, but the
                // finally block still refreshes the snapshot.
                if (!config.IsNeedStrongAlcoholSaleByTimeControl)
                    return;

                // The lock covers reading the items, editing the order and deleting items, so
                // concurrent change handlers cannot interleave these steps.
                lock (syncObject)
                {
                    List<Guid> deleteOrderItemsId = new List<Guid>();

                    // Time is read once so the interval check and the banned-sale message refer to
                    // the same moment.
                    DateTime now = DateTime.Now;

                    // Inside the allowed interval the order is left unchanged.
                    if (config.IsStrongAlcoholSaleInterval(now))
                        return;

                    if (!CanUpdateOrderStrongAlcohol(order))
                        return;

                    // Materialized before the edit so the item set is fixed and the deferred query
                    // is not re-run inside the callback.
                    var strongAlcoholProductItems = GetOrderStrongAlcoholProductItems(order).ToList();

                    if (!strongAlcoholProductItems.Any())
                        return;

                    PluginContext.Operations.TryEditCurrentOrder((editData) =>
                    {
                        var (o, _, vm) = editData;

                        // Items already marked deleted are skipped; the cast to IOrderRootItem is
                        // used to read Deleted.
                        foreach (var orderProductItem in strongAlcoholProductItems.Where(x => !((IOrderRootItem)x).Deleted))
                        {
                            // Every remaining item gets the amount indicator, but only unprinted
                            // ones are queued for deletion. The popup sits inside the loop, so two
                            // offending items show it twice.
                            PluginContext.Operations.AddItemAmountIndicate(orderProductItem);
                            // Only items not yet printed are deleted.
                            if (!orderProductItem.PrintTime.HasValue)
                                deleteOrderItemsId.Add(orderProductItem.Id);
                            vm.ShowOkPopup(UIResources.SaleByTime,
                                config.GetStrongAlcoholSaleBannedByTimeMessage(now),
                                null);
                        }
                    });

                    // Deletion runs after the edit callback, outside it, using ids the callback
                    // collected; if every item was already printed, nothing is deleted.
                    if (deleteOrderItemsId.Any())
                    {
                        ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
                        {
                            PluginContext.Operations.TryDeleteOrderItems(order, deleteOrderItemsId);
                        });
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are shown to the user and logged, not rethrown, so the order change
                // handler does not fail outward.
                PluginContext.Operations.AddErrorMessage(UIResources.ErrorWhileOrderChanged,
                    UIResources.NotificationStrongAlcoholPluginName);
                log.Value.Error(
                    $"Error while OrderChanged CheckStrongAlcoholSaleByTimeInOrder [{order?.Id}] event: {e.ExceptionMessages()}");
            }
            finally
            {
                // Runs on every path, including early returns and exceptions; when order is null
                // the snapshot becomes null.
                orderProductItemsLastChangedState = order?.Items.OfType<IOrderProductItem>().ToList();
            }
        }

        /// <summary>
        /// Проверяет заказ на наличие продуктов которые можно пробивать только по времени и возможность продажи в текущие реал-тайм
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="order"></param>
        private void CheckStrongAlcoholSaleByTimeBeforePayment(IViewManager vm, IOrder order)
        {
            try
            {
                var config = configService.Value.GetConfig(); 

                if (!config.IsNeedStrongAlcoholSaleByTimeControl)
                    return;
                
                // Time is read once so the interval check, the message and the logged window refer
                // to the same moment.
                DateTime now = DateTime.Now;

                // Payment proceeds untouched when no non-deleted strong alcohol item exists or
                // when now lies inside the allowed interval.
                if (!GetOrderStrongAlcoholProductItems(order).Where(x => !x.Deleted).ToList().Any() ||
                    config.IsStrongAlcoholSaleInterval(now))
                    return;

                var message = config.GetStrongAlcoholSaleBannedByTimeMessage(now);

                var weeklyTime = config.GetAllowedTimeSpanWeekSalesStrongAlcohol();

                // The window is looked up by today's DayOfWeek; hh\:mm escapes the colon for
                // TimeSpan formatting, so a start of 9 h 30 min prints 09:30.
                log.Value.Info(
                    $"Payment procedure is blocked due to sale time interval: {weeklyTime[now.DayOfWeek].Start:hh\\:mm} to {weeklyTime[now.DayOfWeek].End:hh\\:mm}.");

                vm.ShowOkPopup(UIResources.SaleByTime,
                    message,
                    null);

                // Cancels payment; the next catch logs it and rethrows it unchanged.
                throw new OperationCanceledException(message);
            }
            catch (OperationCanceledException operationCanceledException)
            {
                log.Value.Error($"Error while CheckStrongAlcoholSaleByTimeBeforePayment [{order?.Id}] event: {operationCanceledException.ExceptionMessages()}");
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation,
                    UIResources.NotificationStrongAlcoholPluginName);
                log.Value.Error($"Error while CheckStrongAlcoholSaleByTimeBeforePayment [{order?.Id}] event: {e.ExceptionMessages()}");

                // Any other failure is also turned into OperationCanceledException, so an error
                // inside the check blocks payment rather than letting it pass.
                throw new OperationCanceledException(e.Message);
            }
        }

        /// <summary>
        /// Получение всех позиций заказа с алкогольной продукцией
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        private IEnumerable<IOrderProductItem> GetOrderStrongAlcoholProductItems(IOrder order)
        {
            var isCocktailByTechCard = configService.Value.GetConfig().IsCocktailsByTechCard;

            List<IMenuItemProductInfoEntityItem> strongAlcoholMenuItems = openForBottlingDbOperations.Value
                .GetStrongAlcoholMenuItemProductInfos()
                .Where(menuProductInfo => menuProductInfo.IsUse)
                .ToList();

            // Stays empty unless cocktails are counted by tech card, so the second filter
            // condition can only match in that mode.
            var cocktailLiquorProducts = new List<IMenuItemProductInfoEntityItem>();

            if (isCocktailByTechCard)
            {
                cocktailLiquorProducts = openForBottlingDbOperations.Value
                    .GetCocktailLiquorMenuItemProductInfos()
                    .Where(menuProductInfo => menuProductInfo.IsUse)
                    .ToList();

                // Liquors are also appended to the strong alcohol list, so an item matching a
                // liquor nomenclature passes the first condition too.
                strongAlcoholMenuItems.AddRange(cocktailLiquorProducts);
            }

            // Returns a deferred query over the order items, evaluated each time it is enumerated;
            // callers call ToList.
            return order.Items.OfType<IOrderProductItem>().Where(orderProductItem =>
                GetNomenclatureStrongAlcoholOrDefault(orderProductItem, strongAlcoholMenuItems) != null ||
                GetNomenclaturesCocktailLiquor(orderProductItem, cocktailLiquorProducts).Any()
            );
        }

        private bool IsNeedFillExternalData(IOrder order,
            IReadOnlyCollection<ITapKegEntityItem> taps, IReadOnlyCollection<IKegAlcoholProductEntityItem> products)
        {
            var orderBeerInfoJson = order.ReadOrderExternalData<OrderBeerInfoJsonVersionWithLoadTTK>();

            // Only draught beer items with a positive amount are compared; zero-amount items are
            // not looked up.
            foreach (var orderProductItem in order.Items.OfType<IOrderProductItem>().Where(x => IsDraughtBeer(x, products) && x.Amount > 0))
            {
                // SingleOrDefault throws if two records share the item id, and that exception
                // reaches the caller.
                var previousBeerInfo = orderBeerInfoJson
                    .Items.SingleOrDefault(i => i.OrderItemId == orderProductItem.Id);

                if (previousBeerInfo == null)
                    return true;

                // Example: stored amount 1 and current amount 2 gives true.
                if (previousBeerInfo.Amount != orderProductItem.Amount)
                    return true;
            }

            // Checked over every stored record, including those of skipped items: a record without
            // a tap, or whose tap is not among taps, forces a refill.
            return orderBeerInfoJson.Items.Any(item =>
                item.TapId == null
                || TapOrDefault(item.TapId, taps) == null);
        }


        /// <summary>
        /// Проверка необходимости записать в OrderExternalData данные о проданном разливном пиве
        /// </summary>
        /// <param name="order"></param>
        /// <param name="products"></param>
        /// <returns></returns>
        private bool IsNeedFillExternalDataVersionWithLoadTTK(IOrder order, IReadOnlyCollection<IMenuItemProductInfoEntityItem> products)
        {
            var orderBeerInfoJson = order.ReadOrderExternalData<OrderBeerInfoJsonVersionWithLoadTTK>();

            foreach (var orderProductItem in order.Items.OfType<IOrderProductItem>().Where(x => IsDraughtBeerVersionWithLoadTTK(x, products) && x.Amount > 0))
            {
                var previousBeerInfo = orderBeerInfoJson
                    .Items.SingleOrDefault(i => i.OrderItemId == orderProductItem.Id);

                if (previousBeerInfo == null)
                    return true;

                // Also true when the stored portion volume differs from the nomenclature Volume,
                // for example 0.5 stored against 0.3 now.
                if (previousBeerInfo.Amount != orderProductItem.Amount ||
                    previousBeerInfo.PortionVolume != GetNomenclatureDraughtBeerOrDefault(orderProductItem, products).Volume)
                    return true;
            }

            // Any stored record lacking portion volume or tara forces a refill.
            return orderBeerInfoJson.Items.Any(item =>
                item.PortionVolume == null
                || item.Tara == null);
        }

        /// <summary>
        /// Проверка необходимости записать в OrderExternalData данных об алкогольной продукции
        /// </summary>
        /// <param name="orderStrongAlcoholExternalData"></param>
        /// <param name="products"></param>
        /// <param name="orderStrongAlcoholProductItems"></param>
        /// <returns></returns>
        private bool IsNeedFillStrongAlcoholExternalData(OrderStrongAlcoholInfoJson orderStrongAlcoholExternalData,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> products,
            List<IOrderProductItem> orderStrongAlcoholProductItems)
        {
            var isCocktailByTechCard = configService.Value.GetConfig().IsCocktailsByTechCard;
            foreach (var orderProductItem in orderStrongAlcoholProductItems)
            {
                // An item can have several records, one per cocktail ingredient raw product.
                var items = orderStrongAlcoholExternalData
                    .Items
                    .Where(i => i.OrderItemId == orderProductItem.Id)
                    .ToList();

                // An item with no record at all means data must be written.
                if (!items.Any())
                    return true;

                // True when, in tech-card mode, an ingredient of the item has no record, or any
                // record has a changed amount, null excise data, or a wrong volume sum. Without
                // tech cards the sum must equal product volume times amount: 0.05 with amount 3
                // needs 0.15, so entries 0.1 and 0.05 pass. In tech-card mode a sum matching
                // either the ingredient or the product total passes. If the nomenclature is null,
                // the lifted product is null and sum != null is true.
                var strongAlcoholProduct = GetNomenclatureStrongAlcoholOrDefault(orderProductItem, products);

                // Проверяется полнота данных о коктейлях по ТТК - это набор ингредиентов и их объём
                if (isCocktailByTechCard &&
                    !GetNomenclaturesCocktailLiquor(orderProductItem, products)
                        .All(x => items.Any(y => y.RawProductId == x.RawProductId))
                    ||
                    items.Any(item => item.Amount != orderProductItem.Amount
                                      || item.ExciseEanVolumeData == null
                                      || !isCocktailByTechCard
                                          && item.ExciseEanVolumeData.Sum(x => x.Volume) != strongAlcoholProduct?.Volume * orderProductItem.Amount
                                      || isCocktailByTechCard
                                          && item.ExciseEanVolumeData.Sum(x => x.Volume) !=
                                          GetNomenclatureCocktailLiquorOrDefault(orderProductItem, products,
                                              item.RawProductId)?.Volume * orderProductItem.Amount
                                          && item.ExciseEanVolumeData.Sum(x => x.Volume) != strongAlcoholProduct?.Volume * orderProductItem.Amount))
                    return true;
            }

            // A record is stale when no listed item has its id while still matching its menu item
            // and size; with an empty item list, any stored record returns true.
            return orderStrongAlcoholExternalData.Items.Any(t => orderStrongAlcoholProductItems.All(i =>
                i.Id != t.OrderItemId || !OrderExtensions.IsMenuItemProductInfo(i, t.MenuItemId, t.SizeId)));
        }
    }
}
