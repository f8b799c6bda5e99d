/*
 * Fills the GTIN list that an order keeps in its external data for marked goods, in either the
 * common-mark or the packed-beer mode, and forwards volume-return and order-sale-data calls to
 * static processors. FillGtinOnOperationsWhichCanBeCancelled is the entry point: it decides
 * whether to run at all, tries to take syncObject without waiting, re-reads the order and, if
 * filling is needed, calls CreateCommonMarkExternalData. CreateCommonMarkExternalData passes every
 * non-deleted product item and modifier through FillCommonExternalData. The collected data is
 * written back in an edit session, retried on EntityModifiedException, and any item left without a
 * GTIN cancels the operation with OperationCanceledException. The mode flag also picks the
 * external-data key and the error texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Editors;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public partial class OrdersTracker : IDisposable
    {
        /// <summary>
        /// Keeps only items with positive ClosedVolume and sums them per (ExciseStamp, ProductId,
        /// MenuItemId, CashRegisterId). Example: two items with the same four values and volumes 3
        /// and 5 become one entry with 8, and an item with volume 0 is dropped. Groups come out in
        /// the order their keys first appear in the input.
        /// </summary>
        internal static List<((string, Guid, Guid, Guid?), Int32)> AggregateReturnClosedVolumes(IList<IOrderSaleDataEntityItem> orderSaleData) =>
            orderSaleData.Where(y => y.ClosedVolume > 0).GroupBy(y => (y.ExciseStamp, y.ProductId, y.MenuItemId, y.CashRegisterId)).Select(y => (y.Key, y.Sum(z => z.ClosedVolume))).ToList();

        /// <summary>
        /// Finds the cash register of the point of sale that serves the product's cooking place
        /// type, or null when no point of sale is found. An unknown product passes a null cooking
        /// place type to the lookup.
        /// </summary>
        private Brarovo.Front.Api.Data.Device.ICashRegisterInfo GetCashRegisterByProduct(Guid productId)
        {
            IProduct product = deps.PluginOperations.Value.TryGetProductById(productId);

            return deps.PluginOperations.Value.TryGetPointOfSaleByCookingPlaceType(product?.CookingPlaceType)?.CashRegister;
        }

        /// <summary>
        /// Thin wrappers: each hands this tracker's dependencies to a static processor and adds no
        /// logic of its own.
        /// </summary>
        private void ReturnCocktailVolumes(IList<IOrderSaleDataEntityItem> orderSaleData, Guid orderId) =>
            CocktailVolumeReturnProcessor.ReturnCocktailVolumes(orderSaleData, orderId, deps.PluginOperations.Value, deps.StrongAlcoholOperations.Value, deps.LocalReturnVolumeOperations.Value, deps.OrderSaleDataDbOperations.Value, deps.OpenForBottlingDbOperations.Value, deps.Log.Value);

        internal void ActualizeOrderSaleData(Guid orderId, IReadOnlyCollection<IOrderSaleDataEntityItem> returnOrderSaleData) =>
            OrderSaleDataActualizer.ActualizeOrderSaleData(orderId, returnOrderSaleData, deps.OrderSaleDataDbOperations.Value, deps.Log.Value);

        internal object GetReturnOrderObject(Guid orderId) =>
            OrderReturnProcessor.GetReturnOrderObject(orderId, deps.PluginOperations.Value, deps.OrderSaleDataDbOperations.Value, deps.Log.Value);

        /// <summary>
        /// Runs with or without a view manager: with vm it may prompt the cashier, and with vm null
        /// it resolves GTINs without any UI and only logs. isBeforeProceedOrderPayment selects
        /// where the edit session comes from and makes unexpected errors cancel the payment step.
        /// isPackedBeer switches between the packed-beer and common-mark rules and their
        /// external-data keys.
        /// </summary>
        internal void FillGtinOnOperationsWhichCanBeCancelled(IViewManager vm, IOrder order, IOperationService operationService, Boolean isBeforeProceedOrderPayment, Boolean isPackedBeer)
        {
            // Set only when Monitor.TryEnter succeeds, so the finally block releases syncObject
            // only if this call owns it.
            Boolean isLockObtained = default;

            try
            {
                // With a view manager, filling runs only while navigating to the payment screen or
                // right before payment; at any other time the method leaves before touching the
                // lock.
                if (vm != null && !IsContinueOperationNavigatingToPaymentScreen && !isBeforeProceedOrderPayment)
                {
                    deps.Log.Value.Warn($"Front is busy while executing {(isPackedBeer ? "PackedBeer" : "CommonMark")}, skipping FillGtinOnOperationsWhichCanBeCancelled!");

                    return;
                }
                else
                {
                    // TryEnter does not wait: if another fill holds syncObject it returns false,
                    // and the branches below decide whether to go on without the lock.
                    isLockObtained = Monitor.TryEnter(syncObject);
                }

                // Re-reads the order by id so the checks below see its current state rather than
                // the passed-in instance; an order that no longer exists ends the call quietly.
                IOrder actualOrder = deps.PluginOperations.Value.TryGetOrderById(order.Id);

                if (actualOrder == null)
                {
                    return;
                }

                IReadOnlyCollection<IMenuItemProductInfoEntityItem> packedBeerAlcoholProducts = null;

                if (isPackedBeer)
                {
                    // Only packed-beer product infos flagged IsUse take part;
                    // FillCommonExternalData reuses this same list to match products and sizes.
                    packedBeerAlcoholProducts = deps.KegTapAndAmountDbOperations.Value.GetPackedBeerAlcoholMenuItemProductInfos().Where(p => p.IsUse).ToList();

                    if (!IsNeedFillPackedBeerExternalData(actualOrder, packedBeerAlcoholProducts))
                    {
                        return;
                    }
                }
                else
                {
                    if (!IsNeedFillCommonMarkExternalData(actualOrder))
                    {
                        return;
                    }
                }

                // Without a view manager no popup can be shown, so the fill goes on even without
                // the lock and relies on the retry below if the order is changed concurrently.
                if (vm == null)
                {
                    if (!isLockObtained)
                    {
                        deps.Log.Value.Warn($"Front is busy while executing {(isPackedBeer ? "PackedBeer" : "CommonMark")}, Empty vm fill will proceed without syncObject and retry on EntityModifiedException.");
                    }

                    // Invalid GTINs are only logged here; each miss is still recorded through
                    // IsAllGtinsFilled and handled after the write.
                    CommonExternalDataExtended emptyVmCommonExternalData = CreateCommonMarkExternalData(vm: null, actualOrder, packedBeerAlcoholProducts, onInvalidGtinInputProduct: orderProductItem =>
                    {
                        deps.Log.Value.Warn($"Empty vm fill: GTIN for product [{orderProductItem.Product.Name}] requires manual input, order [{actualOrder.Id}].");
                    }, onInvalidGtinInputModifier: (orderProductItem, orderModifierItem) =>
                    {
                        deps.Log.Value.Warn($"Empty vm fill: GTIN for modifier [{orderModifierItem.Product.Name}] requires manual input, order [{actualOrder.Id}].");
                    }, silentCancellation: true, isPackedBeer);

                    // When this returns an object, it replaces the collected data and forces a
                    // write even if no GTIN was added.
                    OrderCommonMarkInfoJson orderCommonMarkInfoJson = CreateOrderCommonMarkInfoJsonWithoutDeleted(emptyVmCommonExternalData.OrderExternalData, actualOrder);

                    if (orderCommonMarkInfoJson != null)
                    {
                        emptyVmCommonExternalData.OrderExternalData = orderCommonMarkInfoJson;
                        emptyVmCommonExternalData.IsNeedUpdateExternalData = true;
                    }

                    if (emptyVmCommonExternalData.IsNeedUpdateExternalData)
                    {
                        // Each attempt fetches the order again and opens a fresh edit session, so
                        // a retry after EntityModifiedException works on the newest entity. Before
                        // payment the session comes from the plugin operations, otherwise from the
                        // operation service; changes are submitted only when the session has any.
                        ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
                        {
                            IOrder orderToAddExternalData = deps.PluginOperations.Value.GetOrderById(actualOrder.Id);

                            IEditSession editSession = isBeforeProceedOrderPayment ? deps.PluginOperations.Value.CreateEditSession() : operationService.CreateEditSession();
                            orderToAddExternalData.AddOrderExternalData(emptyVmCommonExternalData.OrderExternalData, editSession, isPackedBeer ? "PackedBeerAlcoholMarkingPlugin" : "CommonMarkAlcoholMarkingPlugin");

                            if (editSession.HasChanges)
                            {
                                operationService.SubmitChanges(editSession, operationService.GetCredentials());
                            }
                        });
                    }

                    // GTINs found so far are already saved; a missing one still cancels the
                    // operation, with a notification because no popup is possible. The exception
                    // passes through the first catch unchanged.
                    if (!emptyVmCommonExternalData.IsAllGtinsFilled)
                    {
                        string errorPopupMessage = isPackedBeer ? UIResources.CannotFinishOperationBecauseOfPackedBeer : UIResources.CannotFinishOperationBecauseOfCommonMark;

                        deps.Log.Value.Error(errorPopupMessage);

                        deps.PluginOperations.Value.AddErrorMessage(errorPopupMessage, isPackedBeer ? UIResources.NotificationPluginName : UIResources.NotificationCommonMarkPluginName);

                        throw new OperationCanceledException(errorPopupMessage);
                    }

                    return;
                }
                else
                {
                    // Another fill holds the lock. The navigation flag is reset so a later call
                    // with vm outside payment returns at the first check. Before payment the
                    // cashier is asked to wait and payment is cancelled; otherwise the fill is
                    // left to a later BeforeProceedOrderPayment or BeforeOrderBillChanged call.
                    if (!isLockObtained)
                    {
                        IsContinueOperationNavigatingToPaymentScreen = false;

                        if (isBeforeProceedOrderPayment)
                        {
                            vm.ShowOkPopup(UIResources.Warning, isPackedBeer ? UIResources.AlcoholMarkingPluginRunningPleaseWait : UIResources.CommonMarkingPluginRunningPleaseWait);

                            throw new OperationCanceledException(isPackedBeer ? UIResources.CannotFinishOperationBecauseOfPackedBeer : UIResources.CannotFinishOperationBecauseOfCommonMark);
                        }

                        deps.Log.Value.Warn($"Front is busy while executing {(isPackedBeer ? "PackedBeer" : "CommonMark")}, could not acquire lock to fill Gtin, expecting execution in BeforeProceedOrderPayment or BeforeOrderBillChanged!");

                        return;
                    }
                }

                // With the lock held, filling may prompt the cashier through vm; a prompt that
                // yields no GTIN is logged by these callbacks and leaves IsAllGtinsFilled false.
                CommonExternalDataExtended commonExternalDataExtended = CreateCommonMarkExternalData(vm, actualOrder, packedBeerAlcoholProducts, onInvalidGtinInputProduct: orderProductItem =>
                {
                    deps.Log.Value.Warn($"User cancelled GTIN input on order [{order.Id}], product [{orderProductItem.Product.Name}]!");
                }, onInvalidGtinInputModifier: (orderProductItem, orderModifierItem) =>
                {
                    deps.Log.Value.Warn($"User cancelled GTIN input on order [{order.Id}], product [{orderProductItem.Product.Name}], modifier [{orderModifierItem.Product.Name}]!");
                }, silentCancellation: true, isPackedBeer);

                OrderCommonMarkInfoJson orderCommonMarkInfoJsonWithoutDeleted = CreateOrderCommonMarkInfoJsonWithoutDeleted(commonExternalDataExtended.OrderExternalData, actualOrder);

                if (orderCommonMarkInfoJsonWithoutDeleted != null)
                {
                    commonExternalDataExtended.OrderExternalData = orderCommonMarkInfoJsonWithoutDeleted;
                    commonExternalDataExtended.IsNeedUpdateExternalData = true;
                }

                if (commonExternalDataExtended.IsNeedUpdateExternalData)
                {
                    // Same write as in the empty-vm branch, done through RetryHelper.
                    RetryHelper.ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
                    {
                        IOrder orderToAddExternalData = deps.PluginOperations.Value.GetOrderById(actualOrder.Id);

                        IEditSession editSession = isBeforeProceedOrderPayment ? deps.PluginOperations.Value.CreateEditSession() : operationService.CreateEditSession();
                        orderToAddExternalData.AddOrderExternalData(commonExternalDataExtended.OrderExternalData, editSession, isPackedBeer ? "PackedBeerAlcoholMarkingPlugin" : "CommonMarkAlcoholMarkingPlugin");

                        if (editSession.HasChanges)
                        {
                            operationService.SubmitChanges(editSession, operationService.GetCredentials());
                        }
                    });
                }

                // Unlike the empty-vm branch, no notification is added here; only the cancellation
                // is raised.
                if (!commonExternalDataExtended.IsAllGtinsFilled)
                {
                    throw new OperationCanceledException(isPackedBeer ? UIResources.CannotFinishOperationBecauseOfPackedBeer : UIResources.CannotFinishOperationBecauseOfCommonMark);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellations, including those raised above, pass through as they are so the
                // caller stops the operation.
                throw;
            }
            catch (Exception ex)
            {
                // Any other error is reported to the user and logged; it becomes a cancellation
                // only before payment, so on other events the operation continues without the
                // GTINs.
                deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorWhileFillGtin, isPackedBeer ? UIResources.NotificationPluginName : UIResources.NotificationCommonMarkPluginName);

                deps.Log.Value.Error($"Error while FillGtinOnPaymentScreenAndBill [{order?.Id}] event: {ex.ExceptionMessages()}");

                if (isBeforeProceedOrderPayment)
                {
                    throw new OperationCanceledException(UIResources.ErrorWhileFillGtin);
                }
            }
            finally
            {
                if (isLockObtained)
                {
                    Monitor.Exit(syncObject);
                }
            }
        }

        /// <summary>
        /// Starts from the external data already stored under the mode's key, with
        /// IsNeedUpdateExternalData false, so only a change triggers a write. Each non-deleted
        /// product item is handled, then each of its non-deleted modifiers. Product items get only
        /// the product callback and modifiers only the modifier callback, which is how
        /// FillCommonExternalData tells which one to call. Only product items pass a size id.
        /// </summary>
        internal CommonExternalDataExtended CreateCommonMarkExternalData(IViewManager vm, IOrder order, IReadOnlyCollection<IMenuItemProductInfoEntityItem> packedBeerAlcoholProducts, Action<IOrderProductItem> onInvalidGtinInputProduct, Action<IOrderProductItem, IOrderModifierItem> onInvalidGtinInputModifier, Boolean silentCancellation, Boolean isPackedBeer)
        {
            CommonExternalDataExtended commonExternalDataExtended = new CommonExternalDataExtended(order.ReadOrderExternalData<OrderCommonMarkInfoJson>(orderExternalDataString: null, isPackedBeer ? "PackedBeerAlcoholMarkingPlugin" : "CommonMarkAlcoholMarkingPlugin"), isNeedUpdateExternalData: false, isAllPackedBeerFilled: true);

            foreach (IOrderProductItem orderProductItem in order.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted))
            {
                FillCommonExternalData(vm, packedBeerAlcoholProducts, onInvalidGtinInputProduct, orderProductItem, onInvalidGtinInputModifier: null, orderModifierItem: null, silentCancellation, isPackedBeer, orderProductItem.Product, orderProductItem.Size?.Id, orderProductItem.Amount, commonExternalDataExtended);

                foreach (IOrderModifierItem orderModifierItem in orderProductItem.AssignedModifiers.Where(i => !i.Deleted))
                {
                    FillCommonExternalData(vm, packedBeerAlcoholProducts, onInvalidGtinInputProduct: null, orderProductItem, onInvalidGtinInputModifier, orderModifierItem, silentCancellation, isPackedBeer, orderModifierItem.Product, orderItemSize: null, orderModifierItem.Amount, commonExternalDataExtended);
                }
            }

            return commonExternalDataExtended;
        }

        /// <summary>
        /// Adds at most one GTIN entry for the product, taken first from the order item's own codes
        /// and otherwise from InputGtin over the resolved barcodes. On failure it calls the
        /// matching callback and clears IsAllGtinsFilled, while the remaining items are still
        /// processed.
        /// </summary>
        internal void FillCommonExternalData(IViewManager vm, IReadOnlyCollection<IMenuItemProductInfoEntityItem> packedBeerAlcoholProducts, Action<IOrderProductItem> onInvalidGtinInputProduct, IOrderProductItem orderProductItem, Action<IOrderProductItem, IOrderModifierItem> onInvalidGtinInputModifier, IOrderModifierItem orderModifierItem, Boolean silentCancellation, Boolean isPackedBeer, IProduct product, Guid? orderItemSize, Decimal amount, CommonExternalDataExtended commonExternalDataExtended)
        {
            IMenuItemProductInfoEntityItem menuItemProductInfoEntityItem = null;

            // Packed-beer mode handles only products without a nomenclature code that match a used
            // packed-beer info for this size; common-mark mode handles only products whose code
            // exists and is not marked.
            if (isPackedBeer)
            {
                if (product.OuterEconomicActivityNomenclatureCode != null)
                {
                    return;
                }

                menuItemProductInfoEntityItem = GetNomenclaturePackedBeerOrDefault(product, orderItemSize, packedBeerAlcoholProducts);

                if (menuItemProductInfoEntityItem == null)
                {
                    return;
                }
            }
            else
            {
                if (product.OuterEconomicActivityNomenclatureCode == null || product.OuterEconomicActivityNomenclatureCode.IsMarked)
                {
                    return;
                }
            }

            // A product already listed, from stored data or from an earlier item in this pass, is
            // skipped, so a product that appears in several items gets one GTIN for the order.
            if (commonExternalDataExtended.OrderExternalData.Items.SingleOrDefault(i => i.ProductId == product.Id) != null)
            {
                return;
            }

            // A GTIN already recorded on the item, the modifier's when a modifier is given, wins
            // over barcodes and needs no prompt.
            String gtinInOrderCodes = orderModifierItem != null ? GetGtin(orderModifierItem) : GetGtin(orderProductItem);

            if (!String.IsNullOrEmpty(gtinInOrderCodes))
            {
                commonExternalDataExtended.OrderExternalData.Items.Add(new OrderItemCommonMarkInfoJson(product.Id, gtinInOrderCodes));
                commonExternalDataExtended.IsNeedUpdateExternalData = true;

                return;
            }

            // Stays empty when a packed-beer product has no 13- or 14-character barcode and no raw
            // product is found for a dish, leaving InputGtin with no candidates.
            IReadOnlyCollection<IBarcodeContainer> barcodeContainers = new List<IBarcodeContainer>();

            if (isPackedBeer)
            {
                // The product's own barcodes are used if any of them is 13 or 14 characters long;
                // otherwise, for a dish, the barcodes of its raw product are used.
                if (product.BarcodeContainers.Any(b => new[] { 13, 14 }.Contains(b.Barcode.Length)))
                {
                    barcodeContainers = product.BarcodeContainers;
                }
                else if (menuItemProductInfoEntityItem.IsDish())
                {
                    IProduct rawProduct = deps.PluginOperations.Value.TryGetProductById(menuItemProductInfoEntityItem.RawProductId);

                    if (rawProduct != null)
                    {
                        barcodeContainers = rawProduct.BarcodeContainers;
                    }
                }
            }
            else
            {
                barcodeContainers = product.BarcodeContainers;
            }

            Boolean hasFailedOfficeGtin = false;

            // Each non-empty barcode is resolved through TryResolveOfficeGtin; null results set
            // hasFailedOfficeGtin and are dropped, and duplicates collapse. The flag is set inside
            // the lazy Select, so it is reliable only after ToList has run. Example: barcodes A,
            // B, A where B fails give one candidate from A, with the flag set.
            List<String> gtinsInBarcodes = barcodeContainers.Where(b => !String.IsNullOrEmpty(b.Barcode)).Select(b =>
            {
                String resolved = TryResolveOfficeGtin(b.Barcode, product.Name);

                if (resolved == null)
                {
                    hasFailedOfficeGtin = true;
                }

                return resolved;
            }).Where(g => g != null).Distinct().ToList();

            // The error appears only when some barcode failed and none resolved; a product with no
            // barcodes at all shows no error here.
            if (!gtinsInBarcodes.Any() && hasFailedOfficeGtin)
            {
                if (vm == null)
                {
                    deps.Log.Value.Warn($"Invalid GTIN from office for product [{product.Name}] (Empty vm: cannot show error popup).");
                }
                else
                {
                    vm.ShowErrorPopup(string.Format(UIResources.InvalidGtinFromOfficeFormat, product.Name));
                }
            }

            // A null result from InputGtin is treated as no GTIN obtained for this item.
            String newGtin = InputGtin(vm, gtinsInBarcodes, product.Name, amount, silentCancellation);

            if (newGtin == null)
            {
                // Nobody saw a prompt without a view manager, so the log lists every input that
                // was tried: item codes, raw barcodes, resolved GTINs, and the nomenclature code's
                // EAN and IsMarked.
                if (vm == null)
                {
                    List<String> barcodes = barcodeContainers.Where(b => !String.IsNullOrEmpty(b.Barcode)).Select(b => b.Barcode).ToList();
                    Brarovo.Front.Api.Data.Device.IOuterEconomicActivityNomenclatureCode outerCode = product.OuterEconomicActivityNomenclatureCode;

                    deps.Log.Value.Warn(String.Format("Empty vm fill: cannot resolve GTIN for {0} product [{1}] (Id={2}). ", isPackedBeer ? "packed beer" : "common mark", product.Name, product.Id) +
                        "GtinInOrderCodes=" + (String.IsNullOrEmpty(gtinInOrderCodes) ? "none" : gtinInOrderCodes) + "; " +
                        "Barcodes=[" + String.Join(", ", barcodes) + "]; " +
                        "ResolvedGtins=[" + String.Join(", ", gtinsInBarcodes) + "]; " +
                        "OuterEanCode=" + (outerCode?.OuterEanCode ?? "null") + "; " +
                        "IsMarked=" + (outerCode == null ? "null, because no OuterEconomicActivityNomenclatureCode found" : outerCode.IsMarked.ToString()) + ".");
                }

                // When called from CreateCommonMarkExternalData, exactly one callback is set: the
                // product one for product items, the modifier one for modifiers.
                if (onInvalidGtinInputProduct != null)
                {
                    onInvalidGtinInputProduct(orderProductItem);
                }
                else
                {
                    onInvalidGtinInputModifier(orderProductItem, orderModifierItem);
                }

                // Clearing the flag makes the caller cancel the operation after it has saved
                // whatever GTINs were found.
                commonExternalDataExtended.IsAllGtinsFilled = false;

                return;
            }

            // The chosen GTIN is stored against the product id and marks the data for writing.
            commonExternalDataExtended.OrderExternalData.Items.Add(new OrderItemCommonMarkInfoJson(product.Id, newGtin));
            commonExternalDataExtended.IsNeedUpdateExternalData = true;
        }
    }
}
