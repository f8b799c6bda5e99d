/*
 * Fills in GTIN data for packed-beer or common-mark products on an order before an operation that
 * can be cancelled. It asks the user for a GTIN when an item has no usable one and saves the
 * result as order external data. FillGtinOnOperationsWhichCanBeCancelled takes a non-blocking lock
 * on syncObject and checks whether any filling is needed. It then calls
 * CreateCommonMarkExternalData, which passes each non-deleted item and modifier through
 * FillCommonExternalData, and drops entries for removed products with
 * CreateOrderCommonMarkInfoJsonWithoutDeleted. The data is written back through an edit session
 * retried on entity modification, and any GTIN still missing cancels the operation.
 * RecreatedStrongAlcoholExternalData separately rebuilds strong-alcohol export data from the
 * order's stored sale records.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Modal;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.StrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Viewmodel;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Fiscalization;
using Brarovo.Front.Api.Data.Fiscalization.Enums;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Service;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using CommonExtensions = Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions.CommonExtensions;
using ExceptionExtensions = Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions.ExceptionExtensions;
using OrderExtensions = Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity.OrderExtensions;
using UIResources = Brarovo.Front.Api.AlcoholMarkingPlugin.Localization.UIResources;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public partial class OrdersTracker : IDisposable
    {
        private void FillGtinOnOperationsWhichCanBeCancelled(
            IViewManager vm,
            IOrder order,
            IOperationService operationService,
            bool isBeforeProceedOrderPayment,
            bool isPackedBeer)
        {
            // Declared outside the try block so the finally block can tell whether syncObject must
            // be released.
            bool isLockTaken = false;
            try
            {
                // TryEnter with no timeout returns at once, so a concurrent run does not block
                // this one; instead the user gets a "please wait" popup further down.
                isLockTaken = Monitor.TryEnter(syncObject);

                // Stays null in common-mark mode, where FillCommonExternalData never reads it.
                IReadOnlyCollection<IMenuItemProductInfoEntityItem> packedBeerAlcoholProducts = null;

                if (isPackedBeer)
                {
                    // Only products marked IsUse count, and the list is built once so it is not
                    // queried again for each order item.
                    packedBeerAlcoholProducts = kegTapAndAmountDbOperations.Value
                        .GetPackedBeerAlcoholMenuItemProductInfos()
                        .Where(p => p.IsUse)
                        .ToList();

                    // Returning before the view-manager and lock checks means nothing is shown or
                    // cancelled when no item needs a GTIN; finally still releases the lock if it
                    // was taken.
                    if (!IsNeedFillPackedBeerExternalData(order, packedBeerAlcoholProducts))
                        return;
                }
                else
                {
                    if (!IsNeedFillCommonMarkExternalData(order))
                        return;
                }

                // Without a view manager no GTIN can be entered, so the error is logged, shown as
                // a notification and the operation is cancelled.
                if (vm == null)
                {
                    var errorMsg = isPackedBeer
                        ? UIResources.CannotFinishOperationBecauseOfPackedBeer
                        : UIResources.CannotFinishOperationBecauseOfCommonMark;

                    log.Value.Error(errorMsg);
                    PluginContext.Operations.AddErrorMessage(
                        errorMsg,
                        isPackedBeer ? UIResources.NotificationPluginName : UIResources.NotificationCommonMarkPluginName);
                    throw new OperationCanceledException(errorMsg);
                }

                // Lock contention is checked only after it is known there is work to do, so a busy
                // lock blocks the operation only when GTINs are actually needed.
                if (!isLockTaken)
                {
                    vm.ShowOkPopup(
                        UIResources.Warning,
                        isPackedBeer
                            ? UIResources.AlcoholMarkingPluginRunningPleaseWait
                            : UIResources.CommonMarkingPluginRunningPleaseWait);

                    throw new OperationCanceledException(isPackedBeer
                        ? UIResources.CannotFinishOperationBecauseOfPackedBeer
                        : UIResources.CannotFinishOperationBecauseOfCommonMark);
                }

                // The callbacks only log the cancelled input, and silentCancellation true is
                // handed on to InputGtin.
                var externalDataExtended = CreateCommonMarkExternalData(
                    vm,
                    order,
                    packedBeerAlcoholProducts,
                    orderProductItem =>
                        log.Value.Warn($"User cancelled GTIN input on order [{order.Id}], product [{orderProductItem.Product.Name}]!"),
                    (orderProductItem, orderModifierItem) =>
                        log.Value.Warn($"User cancelled GTIN input on order [{order.Id}], product [{orderProductItem.Product.Name}], modifier [{orderModifierItem.Product.Name}]!"),
                    silentCancellation: true,
                    isPackedBeer);

                // Gets null when no stored entry belongs to a removed product, and the data built
                // above is then kept as is.
                var orderBeerExternalData = CreateOrderCommonMarkInfoJsonWithoutDeleted(
                    externalDataExtended.OrderExternalData,
                    order);

                if (orderBeerExternalData != null)
                {
                    // Swapping in the pruned data forces a save even if no new GTIN was added.
                    externalDataExtended.OrderExternalData = orderBeerExternalData;
                    externalDataExtended.IsNeedUpdateExternalData = true;
                }

                if (externalDataExtended.IsNeedUpdateExternalData)
                {
                    // Each retry re-reads the order by Id so the external data is attached to the
                    // current version of the entity.
                    ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
                    {
                        var actualsOrder = PluginContext.Operations.GetOrderById(order.Id);
                        // Before payment the session comes from PluginContext.Operations,
                        // otherwise from the given operationService; in both cases it is submitted
                        // through operationService.
                        var editSession = isBeforeProceedOrderPayment
                            ? PluginContext.Operations.CreateEditSession()
                            : operationService.CreateEditSession();

                        // The plugin name keys the stored data and must match the key read by
                        // ReadOrderExternalData in CreateCommonMarkExternalData, or saved GTINs
                        // would not be found on the next run.
                        var pluginName = isPackedBeer ? "PackedBeerAlcoholMarkingPlugin" : "CommonMarkAlcoholMarkingPlugin";
                        actualsOrder.AddOrderExternalData(externalDataExtended.OrderExternalData, editSession, pluginName);

                        // Skips the submit when attaching the data produced no change.
                        if (editSession.HasChanges)
                        {
                            operationService.SubmitChanges(editSession, operationService.GetCredentials());
                        }
                    });
                }

                // Whatever was entered is saved first, then the operation is cancelled if any item
                // is still missing a GTIN, so partial input survives the cancellation.
                if (!externalDataExtended.IsAllGtinsFilled)
                        throw new OperationCanceledException(isPackedBeer
                            ? UIResources.CannotFinishOperationBecauseOfPackedBeer
                            : UIResources.CannotFinishOperationBecauseOfCommonMark);
            }
            catch (OperationCanceledException)
            {
                // Cancellation goes on to the caller to stop the operation; any other exception is
                // only logged and shown, and the operation continues.
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage(
                    UIResources.ErrorWhileFillGtin,
                    isPackedBeer ? UIResources.NotificationPluginName : UIResources.NotificationCommonMarkPluginName);

                log.Value.Error($"Error while FillGtinOnPaymentScreenAndBill [{order?.Id}] event: {ExceptionExtensions.ExceptionMessages(e)}");
            }
            finally
            {
                // Exit is called only when TryEnter succeeded, because Monitor.Exit on a lock the
                // thread does not own throws SynchronizationLockException.
                if (isLockTaken)
                {
                    Monitor.Exit(syncObject);
                }
            }
        }

        /// <summary>
        /// Starts from the data already stored under the plugin key and fills it item by item. For
        /// a product line only the product callback is passed, and for a modifier only the modifier
        /// callback, so FillCommonExternalData calls whichever one is not null.
        /// </summary>
        private CommonExternalDataExtended CreateCommonMarkExternalData(
            IViewManager vm,
            IOrder                                            order,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> packedBeerAlcoholProducts,
            Action<IOrderProductItem>                           onInvalidGtinInputProduct,
            Action<IOrderProductItem, IOrderModifierItem>       onInvalidGtinInputModifier,
            bool                                                silentCancellation,
            bool                                                isPackedBeer)
        {
            // IsAllGtinsFilled starts true and can only be switched to false.
            // IsNeedUpdateExternalData starts false and is set only when an entry is added.
            var commonMarkAlcoholicOrderExternalData = new CommonExternalDataExtended(orderExternalData:             order.ReadOrderExternalData<OrderCommonMarkInfoJson>(null, isPackedBeer ? "PackedBeerAlcoholMarkingPlugin" : "CommonMarkAlcoholMarkingPlugin"), 
                                                                                       isNeedUpdateExternalData:     false, 
                                                                                       isAllGtinsFilled:             true);
            
            var productItems = from i in order.Items.OfType<IOrderProductItem>()
                               where i.Deleted == false
                               select i;

            foreach (var orderItem in productItems)
            {
                // Size Id matters only for packed-beer nomenclature matching, which is why
                // modifiers pass null for it.
                FillCommonExternalData(vm, 
                                        packedBeerAlcoholProducts, 
                                        onInvalidGtinInputProduct, 
                                        orderProductItem: orderItem, 
                                        onInvalidGtinInputModifier: null, 
                                        orderModifierItem: null, 
                                        silentCancellation, 
                                        isPackedBeer, 
                                        product: orderItem.Product, 
                                        orderItemSize: orderItem.Size?.Id, 
                                        amount: orderItem.Amount, 
                                        commonExternalDataExtended: commonMarkAlcoholicOrderExternalData);

                var orderItemModifiers = from i in orderItem.AssignedModifiers where i.Deleted == false select i;

                foreach (var orderItemModifier in orderItemModifiers)
                {
                    FillCommonExternalData(vm, 
                                            packedBeerAlcoholProducts, 
                                            onInvalidGtinInputProduct: null, 
                                            orderProductItem: orderItem, 
                                            onInvalidGtinInputModifier, 
                                            orderModifierItem: orderItemModifier, 
                                            silentCancellation, 
                                            isPackedBeer, 
                                            product: orderItemModifier.Product, 
                                            orderItemSize: null, 
                                            amount: orderItemModifier.Amount,
                                            commonExternalDataExtended: commonMarkAlcoholicOrderExternalData);
                }
            }

            return commonMarkAlcoholicOrderExternalData;
        }

        /// <summary>
        /// Adds at most one GTIN entry per product to the shared data and records a missing GTIN in
        /// its flags. In packed-beer mode it skips products that have an economic activity
        /// nomenclature code or no matching packed-beer nomenclature. In common-mark mode it
        /// handles only products whose code exists and is not IsMarked.
        /// </summary>
        private void FillCommonExternalData(
            IViewManager vm,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> packedBeerAlcoholProducts,
            Action<IOrderProductItem> onInvalidGtinInputProduct,
            IOrderProductItem orderProductItem,
            Action<IOrderProductItem, IOrderModifierItem> onInvalidGtinInputModifier,
            IOrderModifierItem orderModifierItem,
            bool silentCancellation,
            bool isPackedBeer,
            IProduct product,
            Guid? orderItemSize,
            decimal amount,
            CommonExternalDataExtended commonExternalDataExtended)
        {
            IMenuItemProductInfoEntityItem nomenclaturePackedBeer = null;

            if (isPackedBeer)
            {
                if (product.OuterEconomicActivityNomenclatureCode != null)
                    return;
                
                nomenclaturePackedBeer = GetNomenclaturePackedBeerOrDefault(product, orderItemSize, packedBeerAlcoholProducts);

                if (nomenclaturePackedBeer == null)
                    return;
            }
            else
            {
                var productNomenclature = product.OuterEconomicActivityNomenclatureCode;

                if (productNomenclature == null || productNomenclature.IsMarked)
                    return;
            }

            // Entries are keyed by product Id. If one is already there, from stored data or an
            // earlier line of the same product, it is reused and the user is not asked again.
            // Because entries are added only when absent, SingleOrDefault sees at most one match.
            var orderItem =
                commonExternalDataExtended.OrderExternalData.Items.SingleOrDefault(i => i.ProductId == product.Id);

            if (orderItem != null)
                return;

            IReadOnlyCollection<IBarcodeContainer> barcodeContainers = new List<IBarcodeContainer>();

            if (isPackedBeer)
            {
                // The product's own barcodes are used when any is 13 or 14 characters long.
                // Otherwise, for a dish nomenclature, the barcodes of the product found by
                // RawProductId are used, and the list stays empty if that product is not found.
                if (product.BarcodeContainers.Any(b => b.Barcode.Length == 13 || b.Barcode.Length == 14))
                {
                    barcodeContainers = product.BarcodeContainers;
                }
                else if (nomenclaturePackedBeer.IsDish())
                {
                    var pluBasedProduct = PluginContext.Operations.TryGetProductById(nomenclaturePackedBeer.RawProductId);

                    if (pluBasedProduct != null)
                    {
                        barcodeContainers = pluBasedProduct.BarcodeContainers;
                    }
                }
            }
            else
            {
                barcodeContainers = product.BarcodeContainers;
            }

            // Only values 14 characters long after AddLeadingZeroToGtinIfNeed are kept as
            // candidates.
            var gtins = barcodeContainers.Select(b => barcodeHelper.Value.AddLeadingZeroToGtinIfNeed(b.Barcode)).Where(c => c.Length == 14).ToList();
            // The GTIN already on the modifier or item is taken without prompting if it is one of
            // the candidates; otherwise InputGtin asks the user, showing the candidates, product
            // name and amount.
            var gtin = orderModifierItem != null
                       ? GetGtin(orderModifierItem)
                       : GetGtin(orderProductItem);

            var gtinString = gtins.Contains(gtin) ? gtin : InputGtin(vm, gtins, product.Name, amount, silentCancellation);

            // Null means no GTIN was given. The item gets no entry, so the next run prompts for it
            // again.
            if (gtinString == null)
            {
                if (onInvalidGtinInputProduct != null)
                {
                    onInvalidGtinInputProduct(orderProductItem);
                }
                else
                {
                    onInvalidGtinInputModifier(orderProductItem, orderModifierItem);
                }
                
                commonExternalDataExtended.IsAllGtinsFilled = false;
                return;
            }

            commonExternalDataExtended.OrderExternalData.Items.Add(new OrderItemCommonMarkInfoJson(product.Id, gtinString));

            commonExternalDataExtended.IsNeedUpdateExternalData = true;
        }
        
        /// <summary>
        /// order.Items is enumerated again for every stored entry, which the suppressed warning
        /// refers to.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
        private OrderCommonMarkInfoJson CreateOrderCommonMarkInfoJsonWithoutDeleted(
            OrderCommonMarkInfoJson orderBeerExternalData, 
            IOrder order)
        {
            // Removals go to the clone while the loop walks the original's Items.
            var result = (OrderCommonMarkInfoJson)orderBeerExternalData.Clone();

            foreach (var externalDataItem in orderBeerExternalData.Items)
            {
                // An entry is dropped when no non-deleted product item, and no non-deleted
                // modifier on an order item, carries its product Id.
                var isProductDeleted = !order.Items.OfType<IOrderProductItem>().Any(orderProductItem =>
                                                                               orderProductItem.Deleted == false && orderProductItem.Product.Id == externalDataItem.ProductId ||
                                                                               orderProductItem.AssignedModifiers.Any(orderModifierItem =>
                                                                                                                          orderModifierItem.Deleted == false && orderModifierItem.Product.Id == externalDataItem.ProductId));

                if (isProductDeleted)
                {
                    result.Items.Remove(externalDataItem);
                }
            }

            // Equal counts mean nothing was removed, and null tells the caller no pruning update
            // is needed.
            if (result.Items.Count == orderBeerExternalData.Items.Count)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Rebuilds strong-alcohol export data from the order's sale records. It returns false with
        /// an empty object when there are none, and true otherwise, even if no item produced data.
        /// </summary>
        private (bool saleDataFound, OrderStrongAlcoholInfoJson export) RecreatedStrongAlcoholExternalData(
            IOrder order,
            List<IMenuItemProductInfoEntityItem> products,
            List<IOrderProductItem> orderProductItems,
            Config config,
            IList<IOpenForBottlingEntityItem> openForBottlingProducts)
        {
            var orderSaleData = GetOrderSaleData(order.Id);
            if (orderSaleData == null || !orderSaleData.Any()) return (false, new OrderStrongAlcoholInfoJson());

            // Lists the stamps of open-for-bottling entries that appear in the sale data, ordered
            // by opening date.
            var exciseStamps = openForBottlingProducts
                .Where(y => orderSaleData.Any(z => z.ExciseStamp == y.ExciseStamp))
                .OrderBy(y => y.OpeningDate)
                .Select(y => y.ExciseStamp)
                .ToList();
            // Records sent to the server come first, then the rest follow the order in which their
            // stamp's bottle was opened. For example, two sent records with stamps opened on day 2
            // and day 1 sort day-1 first. A stamp not in the list gets IndexOf -1 and sorts ahead
            // of listed ones.
            orderSaleData = orderSaleData
                .OrderByDescending(y => y.IsSentToServer)
                .ThenBy(y => exciseStamps.IndexOf(y.ExciseStamp))
                .ToList();
            var exportOrderStrongAlcoholJson = new OrderStrongAlcoholInfoJson();
            IOrderSaleDataEntityItem orderSaleDataItem = null;
            
            // The order's stored strong-alcohol items are grouped by raw product, amount and menu
            // item, with their excise/EAN/volume data combined for each group.
            var grouped = order.ReadOrderExternalData<OrderStrongAlcoholInfoJson>()
                .Items
                .GroupBy(x => (x.RawProductId, x.Amount, x.MenuItemId))
                .Select(x => (x.Key, x.SelectMany(y => y.ExciseEanVolumeData)))
                .ToList();
            
            foreach (var orderProductItem in orderProductItems)
            {
                var productNomenclature = GetNomenclatureStrongAlcoholOrDefault(orderProductItem, products);

                // A product with no direct nomenclature is treated as a cocktail only when the
                // config enables tech-card cocktails; each liquor nomenclature is then processed
                // with isCocktailProduct true.
                if (productNomenclature == null && config.IsCocktailsByTechCard)
                {
                    var nomenclatures = GetNomenclaturesCocktailLiquor(orderProductItem, products);

                    foreach (var productNomenclatureItem in nomenclatures)
                    {
                        // orderSaleDataItem is passed by ref and shared across all calls, so the
                        // sale record one call leaves in it is seen by the next. The export object
                        // is replaced by each call's result.
                        exportOrderStrongAlcoholJson = GetTemporaryRecreatedStrongAlcoholExternalData(productNomenclatureItem,
                            orderProductItem,
                            ref orderSaleDataItem,
                            exportOrderStrongAlcoholJson,
                            orderSaleData,
                            grouped,
                            openForBottlingProducts,
                            isCocktailProduct: true);
                    }

                    continue;
                }

                // Reached for items with a direct nomenclature, and also when the nomenclature is
                // null and tech-card cocktails are off, in which case null is passed on.
                exportOrderStrongAlcoholJson = GetTemporaryRecreatedStrongAlcoholExternalData(productNomenclature,
                    orderProductItem,
                    ref orderSaleDataItem,
                    exportOrderStrongAlcoholJson,
                    orderSaleData,
                    grouped,
                    openForBottlingProducts);
            }
            return (true, exportOrderStrongAlcoholJson);
        }
    }
}
