/*
 * Handles the strong-alcohol part of an order before payment. It finds strong-alcohol items in the
 * order, plus cocktail-liquor items when cocktails are costed by tech card, and allocates their
 * volume across stored sale records keyed by excise stamp. The result is written back into the
 * order's external data. FillStrongAlcoholOpenedOrderVolume drives the flow: config checks,
 * recreation of existing data, per-item volume filling, then submission through
 * UpdateStrongAlcoholOrderExternalData. Sale records still attached to the order named by
 * StornedOrderId are moved onto the current order by SetOrderSaleDataOrderId.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.Alcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.StrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Orders.DublicateOrder;
using Brarovo.Front.Api.Disposables;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using Brarovo.LocalizationExtractor.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public partial class OrdersTracker : IDisposable
    {
        /// <summary>
        /// Resolves the id through GetReturnOrderObject and reads sale records for the id that
        /// object carries: IOrder.Id for a current order, OrderId for a past order, or the given id
        /// itself when nothing is found. Any other object type yields null rather than an empty
        /// list, so callers must check for null.
        /// </summary>
        private IList<IOrderSaleDataEntityItem> GetOrderSaleData(Guid orderId)
        {
            switch (GetReturnOrderObject(orderId))
            {
                case IOrder currentOrder:
                    return orderSaleDataDbOperations.Value.GetOrderSaleData(currentOrder.Id);

                case PastOrder pastOrder:
                    return orderSaleDataDbOperations.Value.GetOrderSaleData(pastOrder.OrderId);

                case null:
                    return orderSaleDataDbOperations.Value.GetOrderSaleData(orderId);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds one strong-alcohol item for an order product by consuming volume from matching
        /// sale records. The item is appended to tempStrongAlcoholExternalData unless an equal item
        /// is already there. Every path returns that same object, and orderSaleData is mutated in
        /// place, so records consumed here are gone for later calls that share the list.
        /// </summary>
        private OrderStrongAlcoholInfoJson GetTemporaryRecreatedStrongAlcoholExternalData(IMenuItemProductInfoEntityItem nomenclatureStrongAlcohol, IOrderProductItem orderProductItem, ref IOrderSaleDataEntityItem tempSaleEntity, OrderStrongAlcoholInfoJson tempStrongAlcoholExternalData, IList<IOrderSaleDataEntityItem> orderSaleData, IEnumerable<((Guid ProductId, decimal Amount, Guid MenuItemId) _, IEnumerable<ExciseEanVolume> saleEntities)> groupedStrongAlcoholData, IList<IOpenForBottlingEntityItem> openForBottlingProducts, bool isCocktailsVolume)
        {
            if (nomenclatureStrongAlcohol == null)
            {
                // Without a nomenclature there is nothing to allocate, so the data is returned
                // unchanged.
                return tempStrongAlcoholExternalData;
            }

            // Volume still to allocate; for example, 2 portions of a 0.05 nomenclature volume give
            // 0.1.
            var orderStrongAlcoholVolume = orderProductItem.Amount * nomenclatureStrongAlcohol.Volume;
            // Candidates must match the menu item and raw product; for cocktail volume the stamp
            // must also be open for bottling and active in front. Records already sent to the
            // server sort first, because false orders before true. Only stamps present in
            // groupedStrongAlcoholData are kept. ToList takes a snapshot, so removing from
            // orderSaleData inside the loop does not break the enumeration.
            var tempSaleEntities = orderSaleData.Where(x => x.MenuItemId == nomenclatureStrongAlcohol.MenuItemId && x.ProductId == nomenclatureStrongAlcohol.RawProductId && (!isCocktailsVolume || openForBottlingProducts.Any(y => y.ExciseStamp == x.ExciseStamp && y.IsActiveInFront))).OrderBy(x => !x.IsSentToServer).Where(x => groupedStrongAlcoholData.Any(y => y.saleEntities.Any(z => z.ExciseStamp == x.ExciseStamp))).ToList();
            var exciseEanVolumeData = new List<ExciseEanVolume>();
            foreach (var tempSaleEntity1 in tempSaleEntities)
            {
                // tempSaleEntity is passed by ref and carries a record between calls. It is
                // replaced only when IsEqual reports a different record, so an equal record keeps
                // the carried object and whatever volume was already deducted from it.
                if (tempSaleEntity == null || !tempSaleEntity.IsEqual(tempSaleEntity1))
                {
                    tempSaleEntity = tempSaleEntity1;
                }
                // A positive cocktail volume takes priority; otherwise the closed volume is used.
                var isTempSaleEntityCocktailsVolume = tempSaleEntity.CocktailsVolume > 0;
                var volumeFromSaleEntity = isTempSaleEntityCocktailsVolume ? tempSaleEntity.CocktailsVolume : tempSaleEntity.ClosedVolume;
                // Stored volumes are integers scaled by 1000, so 500 becomes 0.5.
                var currentTransactionVolume = volumeFromSaleEntity / 1000m;
                // Records with no remaining volume add nothing and are skipped.
                if (currentTransactionVolume == 0)
                {
                    continue;
                }

                // The record holds less than is still needed, so all of it is taken and the record
                // is dropped from the shared list. Example: need 0.7, record 0.5; 0.5 is added and
                // 0.2 remains.
                if (orderStrongAlcoholVolume > currentTransactionVolume)
                {
                    exciseEanVolumeData.Add(new ExciseEanVolume(tempSaleEntity.ExciseStamp, null, currentTransactionVolume, isTempSaleEntityCocktailsVolume));
                    orderStrongAlcoholVolume -= currentTransactionVolume;
                    orderSaleData.Remove(tempSaleEntity1);
                }
                else
                {
                    // The remainder fits in this record: it is recorded and deducted from the
                    // record, scaled back by 1000 and truncated by the int cast, and allocation
                    // stops. Continuing the example, a record of 1000 gives 0.2 and is left with
                    // 800.
                    exciseEanVolumeData.Add(new ExciseEanVolume(tempSaleEntity.ExciseStamp, null, orderStrongAlcoholVolume, isTempSaleEntityCocktailsVolume));
                    if (isTempSaleEntityCocktailsVolume)
                    {
                        tempSaleEntity.CocktailsVolume -= (int)(orderStrongAlcoholVolume * 1000);
                    }
                    else
                    {
                        tempSaleEntity.ClosedVolume -= (int)(orderStrongAlcoholVolume * 1000);
                    }

                    break;
                }
            }

            // When there were no candidates or all had zero volume, no item is added.
            if (!exciseEanVolumeData.Any())
            {
                return tempStrongAlcoholExternalData;
            }

            var strongAlcoholItem = new OrderItemStrongAlcoholInfoJson(orderProductItem.Id, nomenclatureStrongAlcohol.RawProductId, nomenclatureStrongAlcohol.MenuItemId, exciseEanVolumeData, nomenclatureStrongAlcohol.SizeId, orderProductItem.Amount);
            // An item with the same menu item, order item, raw product, amount and size is treated
            // as already present if at least one of its excise entries matches a new one on stamp,
            // flag, ean and volume.
            if (tempStrongAlcoholExternalData.Items.Any(x => x.MenuItemId == nomenclatureStrongAlcohol.MenuItemId && x.OrderItemId == orderProductItem.Id && x.RawProductId == nomenclatureStrongAlcohol.RawProductId && x.Amount == orderProductItem.Amount && x.SizeId == nomenclatureStrongAlcohol.SizeId && x.ExciseEanVolumeData.Any(y => exciseEanVolumeData.Any(z => z.ExciseStamp == y.ExciseStamp && z.IsCocktailsVolume == y.IsCocktailsVolume && z.Ean == y.Ean && z.Volume == y.Volume))))
            {
                return tempStrongAlcoholExternalData;
            }

            tempStrongAlcoholExternalData.Items.Add(strongAlcoholItem);

            return tempStrongAlcoholExternalData;
        }

        /// <summary>
        /// Exception handling: an OperationCanceledException is logged and rethrown. Any other
        /// exception adds an error notification and is logged; when it has a message, that message
        /// is shown in a popup and rethrown as an OperationCanceledException.
        /// </summary>
        private void FillStrongAlcoholOpenedOrderVolume(IOrder order, IViewManager vm, IOperationService os)
        {
            try
            {
                if (!CanUpdateOrderStrongAlcohol(order))
                {
                    log.Value.Info($"Cannot update order where id: {order.Id}, number: {order.Number}, type: {order.OrderType}, orderServiceType: {order.OrderType?.OrderServiceType}");
                    return;
                }

                log.Value.Info($"BeforeProceedOrderPayment order id: {order.Id}, number: {order.Number}");
                var config = configService.Value.GetConfig();

                CheckStrongAlcoholSaleByTimeBeforePayment(vm, order);
                var strongAlcoholProducts = openForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos().Where(x => x.IsUse).ToList();
                // With tech-card cocktails, cocktail-liquor infos join the product list. Excise
                // stamps are actualized only for raw products that are actually used by items of
                // this order.
                if (config.IsCocktailsByTechCard)
                {
                    var usableStrongAlcoholProducts = openForBottlingDbOperations.Value
                        .GetCocktailLiquorMenuItemProductInfos().Where(x => x.IsUse).ToList();
                    strongAlcoholProducts.AddRange(usableStrongAlcoholProducts);
                    var strongAlcoholRawProductIds = usableStrongAlcoholProducts
                        .Where(x => order.Items.OfType<IOrderProductItem>().Any(y => y.IsCocktailLiquor(x)))
                        .Select(x => x.RawProductId)
                        .Distinct()
                        .ToArray();
                    strongAlcoholDataOperations.Value
                        .ActualizeIsActiveInFrontExciseStamps(strongAlcoholRawProductIds);
                }

                var strongAlcoholList = GetStrongAlcoholProductItems(order, strongAlcoholProducts).ToList();
                // With no strong alcohol in the order, sale records are moved from the storned
                // order when there is one. If this order already has sale records, they are left
                // alone. Otherwise stale external data is cleared by writing an empty object.
                if (!strongAlcoholList.Any())
                {
                    log.Value.Info($"No strong alcohol found in order, returning!");
                    var orderStrongAlcoholExternalData = order.ReadOrderExternalData<OrderStrongAlcoholInfoJson>();
                    if (order.StornedOrderId != null)
                    {
                        SetOrderSaleDataOrderId((Guid)order.StornedOrderId, order.Id);
                        return;
                    }

                    var orderSaleData = orderSaleDataDbOperations.Value.GetOrderSaleData(order.Id);
                    if (orderSaleData.Any())
                    {
                        return;
                    }

                    if (orderStrongAlcoholExternalData.Items.Any())
                    {
                        UpdateStrongAlcoholOrderExternalData(order, new OrderStrongAlcoholInfoJson(), os);
                    }

                    return;
                }

                var strongAlcoholConfigErrors = configService.Value.GetConfig().GetStrongAlcoholConfigErrors();
                // Config errors are joined by newlines and shown, then processing is cancelled;
                // the first catch logs the cancellation and rethrows it.
                if (strongAlcoholConfigErrors.Any())
                {
                    var strongAlcoholConfigErrorsString = string.Join("\n", strongAlcoholConfigErrors);
                    vm.ShowErrorPopup(strongAlcoholConfigErrorsString);
                    throw new OperationCanceledException(strongAlcoholConfigErrorsString);
                }

                var openForBottlingProducts = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts();
                // isRecreated reports that the external data was rebuilt from sale records. When
                // nothing is left to fill, the data is saved only in that case.
                var (isRecreated, orderStrongAlcoholExternalData) = RecreatedStrongAlcoholExternalData(order, strongAlcoholProducts, strongAlcoholList, config, openForBottlingProducts);
                if (!IsNeedFillStrongAlcoholExternalData(orderStrongAlcoholExternalData, strongAlcoholProducts, strongAlcoholList))
                {
                    log.Value.Info($"No strong alcohol data found to process, returning!");
                    if (!isRecreated)
                    {
                        return;
                    }

                    log.Value.Info("But strong alcohol external data will be updated according sales in OrderSaleData!");
                    UpdateStrongAlcoholOrderExternalData(order, orderStrongAlcoholExternalData, os);

                    //OrderSaleData иногда застревают на первоначальном заказе.
                    if (order.StornedOrderId != null)
                    {
                        SetOrderSaleDataOrderId((Guid)order.StornedOrderId, order.Id);
                    }

                    return;
                }

                // Local return volumes per product, converted from the scaled integer, so 250
                // becomes 0.25. ToDictionary throws on a duplicate ProductId, and that exception
                // reaches the generic catch.
                var returnVolumes = localReturnVolumeOperations.Value.GetLocalReturnVolumes()
                    .ToDictionary(x => x.ProductId, x => (decimal)x.CocktailsVolume / 1000m);

                // Accumulates changed volume per raw product and volume kind across all items. It
                // is passed by ref together with openForBottlingProducts and returnVolumes, so
                // each item sees the deductions made for earlier items.
                var changedCocktailsVolume = new Dictionary<(Guid RawProductId, bool IsCocktailsVolume), decimal>();
                // Deleted items are ignored.
                foreach (var orderItem in order.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted))
                {
                    log.Value.Info($"Processing orderProductItem -> id: {orderItem.Id}, name: {orderItem.ProductCustomName}, product.Id: {orderItem.Product.Id}, product.Name: {orderItem.Product.Name}");
                    var nomenclature = GetNomenclatureStrongAlcoholOrDefault(orderItem, strongAlcoholProducts);
                    // A direct strong-alcohol match wins. Only items without one are searched for
                    // cocktail liquors, and each liquor is filled with the cocktail flag set to
                    // true.
                    if (nomenclature != null)
                    {
                        FillStrongAlcoholVolumeData(nomenclature, orderItem, orderStrongAlcoholExternalData, order.Id, ref changedCocktailsVolume, vm, false, ref openForBottlingProducts, ref returnVolumes);
                    }
                    else if (config.IsCocktailsByTechCard)
                    {
                        var nomenclatureCocktailLiquors = GetNomenclaturesCocktailLiquor(orderItem, strongAlcoholProducts);
                        foreach (var nomenclatureCocktail in nomenclatureCocktailLiquors)
                        {
                            FillStrongAlcoholVolumeData(nomenclatureCocktail, orderItem, orderStrongAlcoholExternalData, order.Id, ref changedCocktailsVolume, vm, true, ref openForBottlingProducts, ref returnVolumes);
                        }
                    }
                }


                // Saved once after all items are processed; sale records are then moved from the
                // storned order.
                UpdateStrongAlcoholOrderExternalData(order, orderStrongAlcoholExternalData, os);

                //OrderSaleData иногда застревают на первоначальном заказе.
                if (order.StornedOrderId != null)
                {
                    SetOrderSaleDataOrderId((Guid)order.StornedOrderId, order.Id);
                }
            }
            catch (OperationCanceledException operationEx)
            {
                var errorMessage = $"Error while {nameof(BeforeProceedOrderPayment)} [{order?.Id}] event: {operationEx.ExceptionMessages()}";
                log.Value.Error(errorMessage);
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation, UIResources.NotificationStrongAlcoholPluginName);
                var errorMessage = $"Error while {nameof(BeforeProceedOrderPayment)} [{order?.Id}] event: {ex.ExceptionMessages()}";
                log.Value.Error(errorMessage);

                // An exception with an empty message is only logged and notified, and the method
                // returns normally without cancelling.
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    vm?.ShowErrorPopup(ex.Message);
                    throw new OperationCanceledException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Opens a fresh edit session and re-reads the order by id, so the data attaches to the
        /// current state of the order. Changes are submitted only when the session has any. The
        /// whole block is handed to ExecuteActionSeveralTimesWhileEntityModifiedException for
        /// repeated attempts.
        /// </summary>
        private void UpdateStrongAlcoholOrderExternalData(IOrder order, OrderStrongAlcoholInfoJson orderStrongAlcoholExternalData, IOperationService os)
        {
            ExecuteActionSeveralTimesWhileEntityModifiedException(() =>
            {
                var es = PluginContext.Operations.CreateEditSession();
                PluginContext.Operations.GetOrderById(order.Id)
                    .AddOrderExternalData(orderStrongAlcoholExternalData, es);
                if (es.HasChanges)
                {
                    os.SubmitChanges(es, os.GetCredentials());
                }
            });
        }

        /// <summary>
        /// Reassigns sale records by removing them and adding copies that carry the destination
        /// order id. Every other field is copied, except the record Id, which the constructor does
        /// not take. With no source records, nothing changes.
        /// </summary>
        private void SetOrderSaleDataOrderId(Guid sourceOrderId, Guid destinationOrderId)
        {
            var orderSaleDataFromSource = orderSaleDataDbOperations.Value.GetOrderSaleData(sourceOrderId);

            if (!orderSaleDataFromSource.Any())
            {
                return;
            }

            log.Value.Info($"Changing in {nameof(OrderSaleData)} source order id: {sourceOrderId} to order id: {destinationOrderId}");
            orderSaleDataDbOperations.Value.RemoveOrderSaleData(orderSaleDataFromSource.Select(x => x.Id).ToList());
            orderSaleDataDbOperations.Value.AddOrderSaleData(orderSaleDataFromSource.Select(x => new OrderSaleDataEntityItem(x.ProductId, x.MenuItemId, destinationOrderId, x.ExciseStamp, x.ChequeDate, x.ClosedVolume, x.CocktailsVolume, x.IsSentToServer, x.CashRegisterId)).ToList());
        }
    }
}
