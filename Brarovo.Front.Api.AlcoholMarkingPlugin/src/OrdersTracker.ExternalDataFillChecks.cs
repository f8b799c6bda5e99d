/*
 * Decides whether the marking data stored on an order (strong alcohol, packed beer and common-mark
 * entries) is out of step with the order's items. It also applies item amount changes, deletions
 * and new marking data to an order in one edit session, and asks the cashier for a GTIN. Each
 * check compares the stored entries with the live order items in both directions. It returns true
 * as soon as an item has no matching entry, or an entry has no matching item. A retry helper
 * repeats an action when the order entity was modified concurrently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.StrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Editors;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public partial class OrdersTracker : IDisposable
    {
        /// <summary>
        /// Returns true when the strong-alcohol entries must be rebuilt for the given product
        /// items. That happens when an item has no entry, or when in tech-card cocktail mode a
        /// liquor ingredient has no entry with its RawProductId. It also happens when an entry's
        /// amount or excise volumes do not match the item, or when an entry points at an item that
        /// is not in the list or no longer matches its menu item and size.
        /// </summary>
        internal bool IsNeedFillStrongAlcoholExternalData(OrderStrongAlcoholInfoJson orderStrongAlcoholExternalData,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> products,
            List<IOrderProductItem> orderProductItems, Config config)
        {
            var isCocktailByTechCard = this.deps.ConfigService.Value.GetConfig().IsCocktailsByTechCard;
            foreach (var orderProductItem in orderProductItems)
            {
                var items = orderStrongAlcoholExternalData.Items.Where(i => i.OrderItemId == orderProductItem.Id).ToList();

                if(!items.Any())
                    return true;

                var strongAlcoholProduct = GetNomenclatureStrongAlcoholOrDefault(orderProductItem, products);
                // In cocktail mode every liquor nomenclature of the tech card must be covered by
                // at least one entry with the same RawProductId.
                if (isCocktailByTechCard && !GetNomenclaturesCocktailLiquor(orderProductItem, products).All(x => items.Any(y => y.RawProductId == x.RawProductId )))
                    return true;

                // An entry matches only if its Amount equals the item amount and its excise
                // volumes add up to the expected total. Any entry that fails makes the whole check
                // true.
                if (items.Any(item =>
                {
                    if (item.Amount == orderProductItem.Amount && item.ExciseEanVolumeData != null)
                    {
                        // Example: a nomenclature volume of 0.5 and an item amount of 2 expect a
                        // volume sum of 1.0. With no strong-alcohol nomenclature the right side is
                        // null, which never compares equal, so the item counts as mismatched.
                        if (!isCocktailByTechCard)
                            return item.ExciseEanVolumeData.Sum(x => x.Volume) !=
                                   strongAlcoholProduct?.Volume * orderProductItem.Amount;

                        // In cocktail mode the sum may match either the liquor ingredient's volume
                        // or the strong-alcohol volume, each multiplied by the item amount. It is
                        // a mismatch only if it equals neither.
                        return item.ExciseEanVolumeData.Sum(x => x.Volume) !=
                               GetNomenclatureCocktailLiquorOrDefault(orderProductItem, products, item.RawProductId)?.Volume * orderProductItem.Amount
                               && item.ExciseEanVolumeData.Sum(x => x.Volume) !=
                               strongAlcoholProduct?.Volume * orderProductItem.Amount;
                    }

                    return true;
                }))
                {
                    return true;
                }
            }

            // Catches stale entries: an entry whose OrderItemId is absent from the list, or whose
            // item is no longer the product info for the entry's MenuItemId and SizeId.
            return orderStrongAlcoholExternalData.Items.Any(t =>
                orderProductItems.All(i => i.Id != t.OrderItemId || !i.IsMenuItemProductInfo(t.MenuItemId, t.SizeId)));
        }

        /// <summary>
        /// Selects the non-deleted product items that have a strong-alcohol nomenclature. When
        /// tech-card cocktail mode is on, it also selects items that have a cocktail liquor
        /// nomenclature.
        /// </summary>
        private IEnumerable<IOrderProductItem> GetStrongAlcoholProductItems(IOrder order, IReadOnlyCollection<IMenuItemProductInfoEntityItem> products)
        {
            var isCocktailLiquorByTechCard = deps.ConfigService.Value.GetConfig().IsCocktailsByTechCard;
            return order.Items
                .OfType<IOrderProductItem>()
                .Where(opi => !opi.Deleted && (IsNomenclatureStrongAlcohol(opi, products) || (isCocktailLiquorByTechCard && IsNomenclatureCocktailLiquor(opi, products))));
        }

        internal bool IsNeedFillPackedBeerExternalData(IOrder order, IReadOnlyCollection<IMenuItemProductInfoEntityItem> products)
        {
            var orderBeerExternalData = order.ReadOrderExternalData<OrderCommonMarkInfoJson>(null, "PackedBeerAlcoholMarkingPlugin");

            // Only non-deleted items that have no economic activity nomenclature code and do have
            // a packed-beer nomenclature need a beer entry.
            foreach (var orderProductItem in order.Items.OfType<IOrderProductItem>().Where(opi => !opi.Deleted && opi.Product.OuterEconomicActivityNomenclatureCode == null && GetNomenclaturePackedBeerOrDefault(opi.Product, opi.Size?.Id, products) != null))
            {
                // Entries are matched by ProductId. Two entries with the same ProductId make
                // SingleOrDefault throw instead of returning.
                if (orderBeerExternalData.Items.SingleOrDefault(i => i.ProductId == orderProductItem.Product.Id) == null) return true;
            }

            // An entry whose product no longer appears on any non-deleted item also forces a
            // refill.
            return orderBeerExternalData.Items.Any(item => !order.Items.OfType<IOrderProductItem>().Any(orderProductItem => !orderProductItem.Deleted && orderProductItem.Product.Id == item.ProductId));
        }

        internal bool IsNeedFillCommonMarkExternalData(IOrder order)
        {
            var orderCommonMarkExternalData = order.ReadOrderExternalData<OrderCommonMarkInfoJson>(null, "CommonMarkAlcoholMarkingPlugin");

            //Если нет такой записи - заполняем внешние данные.
            foreach (var orderProductItem in order.Items.OfType<IOrderProductItem>())
            {
                // Only items whose nomenclature code is present but not marked need a common-mark
                // entry. Modifiers below are checked by the same rule.
                if (
                        !orderProductItem.Deleted &&
                        orderProductItem.Product.OuterEconomicActivityNomenclatureCode != null &&
                        !orderProductItem.Product.OuterEconomicActivityNomenclatureCode.IsMarked &&
                        orderCommonMarkExternalData.Items.SingleOrDefault(i => i.ProductId == orderProductItem.Product.Id) == null
                    )
                    return true;

                foreach (var orderModifierItem in orderProductItem.AssignedModifiers)
                {
                    if (
                            !orderModifierItem.Deleted &&
                            orderModifierItem.Product.OuterEconomicActivityNomenclatureCode != null &&
                            !orderModifierItem.Product.OuterEconomicActivityNomenclatureCode.IsMarked &&
                            orderCommonMarkExternalData.Items.SingleOrDefault(i => i.ProductId == orderModifierItem.Product.Id) == null
                        )
                        return true;
                }
            }

            //У позиции чека могли удалить код товарной группы - тогда чистим внешние данные.
            foreach (var externalDataItem in orderCommonMarkExternalData.Items)
            {
                // The entry is kept if its ProductId belongs to a non-deleted product item or to a
                // non-deleted modifier.
                if (order.Items.OfType<IOrderProductItem>().Any(orderProductItem => !orderProductItem.Deleted && Equals(orderProductItem.Product.Id, externalDataItem.ProductId)
                    || orderProductItem.AssignedModifiers.Any(orderModifierItem => !orderModifierItem.Deleted && Equals(orderModifierItem.Product.Id,
                        externalDataItem.ProductId)))) continue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs the action again when it throws EntityModifiedException, allowing five attempts in
        /// all with a 300 ms pause between them. The fifth failure is rethrown. Any other exception
        /// propagates at once, and the calling thread is blocked during the pauses.
        /// </summary>
        internal void ExecuteActionSeveralTimesWhileEntityModifiedException(Action updateAction)
        {
            var attemptsCount = 0;
            var isActionExecuted = false;
            do
            {
                try
                {
                    updateAction.Invoke();
                    isActionExecuted = true;
                }
                catch (EntityModifiedException)
                {
                    attemptsCount++;
                    if (attemptsCount == 5) throw;
                    System.Threading.Thread.Sleep(300);
                }
            }
            while (!isActionExecuted);
        }

        /// <summary>
        /// Runs the edit inside TryEditCurrentOrder, which supplies the operation service and the
        /// current order to the method below.
        /// </summary>
        private void UpdateOrderExternalDataAmountAndDeletedItems<T>(bool isNeedUpdateExternalData,
            T orderBeerExternalData,
            IReadOnlyCollection<(decimal Item1, Guid Item2)> changedAmountAndOrderItems,
            IReadOnlyCollection<Guid> deletedOrderItemsId,
            IReadOnlyCollection<(Guid Item1, Guid Item2)> deletedOrderItemsModifiersId,
            string externalDataKey = null) where T : class, new()
        {
            this.deps.PluginOperations.Value.TryEditCurrentOrder(
                x => UpdateOrderExternalDataAmountAndDeletedItemsInOperationService(x.operationService,
                    x.order, isNeedUpdateExternalData, orderBeerExternalData, changedAmountAndOrderItems, deletedOrderItemsId,
                    deletedOrderItemsModifiersId, externalDataKey));
        }

        /// <summary>
        /// Puts amount changes, item deletions, modifier deletions and the marking data into a
        /// single edit session, so they are submitted together.
        /// </summary>
        private void UpdateOrderExternalDataAmountAndDeletedItemsInOperationService<T>(IOperationService operationService, IOrder order,
            bool isNeedUpdateExternalData,
            T orderBeerExternalData,
            IReadOnlyCollection<(decimal Item1, Guid Item2)> changedAmountAndOrderItems,
            IReadOnlyCollection<Guid> deletedOrderItemsId,
            IReadOnlyCollection<(Guid Item1, Guid Item2)> deletedOrderItemsModifiersId,
            string externalDataKey=null) where T : class, new()
        {
                IEditSession editSession = operationService.CreateEditSession();

                foreach (var (amount, orderItemId) in changedAmountAndOrderItems)
                {
                    // Single throws if the id is not on the order or occurs twice, and the cast
                    // fails if the item is not a product item. Every id passed in must name an
                    // existing product item.
                    editSession.ChangeOrderCookingItemAmount(amount,
                        (IOrderProductItem)order.Items.Single(item => item.Id == orderItemId), order);
                }

                foreach (var deletedOrderItemId in deletedOrderItemsId)
                    editSession.DeleteOrderItem(order,
                        (IOrderProductItem)order.Items.Single(item => item.Id == deletedOrderItemId));

                // Each tuple holds the parent order item id first and the modifier id second. The
                // modifier is looked up among that item's assigned modifiers.
                foreach (var (item1, deletedOrderItemModifier) in deletedOrderItemsModifiersId)
                {
                    editSession.DeleteOrderModifierItem(order,
                        (IOrderProductItem)order.Items.Single(item => item.Id == item1),
                        ((IOrderProductItem)order.Items.Single(item => item.Id == item1)).AssignedModifiers
                        .Single(item => item.Id == deletedOrderItemModifier));
                }

                // The marking data is written under externalDataKey in the same session, so it is
                // committed together with the item changes.
                if (isNeedUpdateExternalData)
                    order.AddOrderExternalData(orderBeerExternalData, editSession, externalDataKey);

                // Nothing is submitted when the session holds no changes, for example when all the
                // lists are empty and no data update is requested.
                if (editSession.HasChanges)
                {
                    operationService.SubmitChanges(editSession, operationService.GetCredentials());
                }
        }

        /// <summary>
        /// Returns a GTIN for the item, or null when it is cancelled or there is no view manager.
        /// No candidates means the cashier must type or scan one. A single candidate is returned
        /// without any UI. Several candidates are offered in a chooser.
        /// </summary>
        internal string InputGtin(IViewManager vm, IList<string> gtins, string orderProductItemName,
            decimal orderProductItemAmount, bool silentCancellation)
        {
            switch (gtins.Count)
            {
                case 0:
                {
                    if (vm == null)
                    {
                        return null;
                    }

                    var gtin = default(string);
                    while (true)
                    {
                        var guessCodeDialog = vm.ShowExtendedKeyboardDialog(
                            string.Format(UIResources.InputOrScanGtin, orderProductItemName), "", true, int.MaxValue);

                        string inputtedGtin;
                        switch (guessCodeDialog)
                        {
                            // A null dialog result means the cashier cancelled. Without silent
                            // cancellation a confirmation is shown: declining it reopens the
                            // input, and accepting it returns null.
                            case null:
                            {
                                if (silentCancellation)
                                    return null;
                                if (!vm.ShowOkCancelPopup(UIResources.Warning,
                                        string.Format(UIResources.CancelAddOrderProducItemWithAmountFormat, orderProductItemName,
                                            orderProductItemAmount)))
                                    continue;
                                return null;
                            }
                            case StringInputDialogResult stringInputDialogResult:
                                inputtedGtin = stringInputDialogResult.Result;
                                break;
                            case BarcodeInputDialogResult barcodeInputDialogResult:
                                inputtedGtin = barcodeInputDialogResult.Barcode;
                                break;
                            default:
                                // Any dialog result other than typed text or a scanned barcode is
                                // treated as an error.
                                throw new ArgumentOutOfRangeException();
                        }

                        gtin = inputtedGtin;

                        // Text containing the group separator character (code 29) is treated as a
                        // full mark code. The GTIN is taken from it by CheckMarkPrefix, after a
                        // leading separator is stripped.
                        if (gtin.Contains((char) 29))
                        {
                            if (gtin.FirstOrDefault() == (char) 29) gtin = gtin.Substring(1);
                            if (deps.BarcodeHelper.Value.CheckMarkPrefix(gtin, out var gtinFromBarCode)) return gtinFromBarCode;

                            vm.ShowErrorPopup(string.Format(UIResources.BarcodeHelperGetGTINErrorTryAgainFormat, gtin));
                            continue;
                        }

                        // Plain input must be digits only. Otherwise an error is shown and the
                        // prompt repeats.
                        if (!gtin.All(char.IsDigit))
                        {
                            vm.ShowErrorPopup(string.Format(UIResources.InputGtinMustContainOnlyDigitsTryAgainFormat, gtin));
                            continue;
                        }

                        // The GTIN is returned in normalized form. If normalization fails, the
                        // cashier is asked again.
                        if (!deps.BarcodeHelper.Value.TryGetNormalizedGtin(gtin, out var normalizedGtin))
                        {
                            vm.ShowErrorPopup(string.Format(UIResources.InputCodeHasToContain13or14SymbolsTryAgainFormat, gtin));
                            continue;
                        }

                        return normalizedGtin;
                    }
                }

                // With exactly one candidate it is used directly, even when no view manager is
                // given.
                case 1:
                    return gtins.First();
            }

            if (vm == null)
            {
                return null;
            }

            string choosenGtin;
            do
            {
                // The first candidate is preselected. A null choice means the chooser was closed
                // without a selection.
                choosenGtin = vm.ShowChooserPopup(string.Format(UIResources.ChooseGtinFormat, orderProductItemName), gtins, i => i,
                    gtins.First());
                if (choosenGtin != null)
                    return choosenGtin;
                if (silentCancellation)
                    return null;
            } while (!vm.ShowOkCancelPopup(UIResources.Warning,
                string.Format(UIResources.CancelAddOrderProducItemWithAmountFormat, orderProductItemName,
                    orderProductItemAmount)));

            // Reached only after the cashier confirms cancelling the item.
            return null;
        }
    }
}
