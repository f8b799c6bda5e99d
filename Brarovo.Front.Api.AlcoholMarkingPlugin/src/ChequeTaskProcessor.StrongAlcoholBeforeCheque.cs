/*
 * Checks and records strong excise alcohol in an order before its cheque is printed, for both
 * sales and refunds. ProcessStrongAlcohol applies the guards, then sends the pure portions through
 * ProcessStrongAlcoholProductsIntoClosed. That method reads the cash register, builds
 * ChequeTaskData and either refunds products already sent to UTM or writes off the volumes not yet
 * recorded, storing closed volumes. When cocktails are counted by tech card, cocktail volumes are
 * handled after the pure portions, and a cocktail failure rolls the pure portions back. Delivery
 * orders holding such alcohol are refused, and failures reach the caller as
 * OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;
using static Brarovo.Front.Api.AlcoholMarkingPlugin.Common.OrderValidation;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    /// <summary>
    /// Акцизный алкоголь
    /// </summary>
    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        private void ProcessStrongAlcohol(ChequeTask chequeTask, ICashRegisterInfo device, IViewManager viewManager)
        {
            // Stops when ContinueStrongAlcoholProcessing returns false; otherwise it also supplies
            // the order used by every later step.
            if (!ContinueStrongAlcoholProcessing(chequeTask.OrderId, chequeTask.IsRefund, out IOrder order))
            {
                return;
            }

            // Config is read once here, and its IsCocktailsByTechCard flag selects the cocktail
            // steps on both paths.
            var config = deps.ConfigService.Value.GetConfig();
            EnsureStrongAlcoholOrderNotOnVirtualFiscalRegister(order, device, config.IsCocktailsByTechCard);
            // Nothing is processed when the cheque has no sales of an allowed transfer type.
            if (HasNoAllowedChequeTransferTypeSales(chequeTask.Sales))
            {
                return;
            }

            if (chequeTask.IsRefund)
            {
                // The refund volume check runs before anything is sent, so a shortage cancels the
                // refund without touching UTM.
                EnsureEnoughVolumeForRefund(order, chequeTask.Sales, viewManager, config.IsCocktailsByTechCard);
                ProcessStrongAlcoholProductsIntoClosed(chequeTask, device, order, viewManager, out var chequeTaskData);
                // The out value is null only when the register data could not be read; every later
                // return in that method comes after the data has been built.
                if (chequeTaskData is null)
                {
                    return; // nothing was sent to UTM
                }
                
                if (config.IsCocktailsByTechCard)
                {
                    // Cocktail refunds run only after pure portions were refunded with valid
                    // cheque data.
                    ProcessCocktailsRefundBeforeCheque(chequeTask, order);
                }
            }
            else
            {
                // Доставочный заказ с крепким алкоголем: проведение оплаты прерывается
                EnsureNoStrongAlcoholInDeliveryOrder(order, config);
                
                if (config.IsCocktailsByTechCard)
                {
                    // Volumes of cocktails no longer in the order are returned before the
                    // shared-volume and open-bottle check is made.
                    ReturnCocktailVolumesNotInOrder(order, GetChequeDateTime(chequeTask));

                    EnsureEnoughSharedVolumeOrOpenBottles(order, chequeTask.Sales, viewManager);
                }

                // processing strong alcohol products
                var strongAlcoholProducts = ProcessStrongAlcoholProductsIntoClosed(chequeTask, device, order, viewManager, out var chequeTaskData);
                if (chequeTaskData is null)
                {
                    return; // nothing was sent to UTM
                }
                // Without tech-card cocktails the sale is finished once the pure portions are
                // written off.
                if (!config.IsCocktailsByTechCard)
                {
                    return;
                }
                // processing cocktails
                try
                {
                    ProcessSaleCocktails(chequeTask, device, viewManager);
                }
                catch (Exception ex)
                {
                    // Pure portions are rolled back only when some were produced, which includes
                    // those recorded on an earlier attempt.
                    if (strongAlcoholProducts.Any() && chequeTaskData is not null)
                    {
                        // the writeoff of the cocktail ingredients failed — roll back the
                        // already processed pure portions
                        RollbackPurePortionsAfterCocktailFailure(chequeTask.OrderId, strongAlcoholProducts, chequeTaskData);
                    }

                    // Cancellations pass through unchanged after the rollback; any other error is
                    // logged and wrapped, so the caller always sees a cancellation.
                    if (ex is OperationCanceledException)
                    {
                        throw;
                    }

                    deps.Log.Value.Error("Error in ProcessSaleCocktails, rolling back pure portions.", ex);
                    throw new OperationCanceledException(UIResources.ErrorWhileProcessingDataIntoCocktails, ex);
                }
            }
        }

        /// <summary>
        /// Прерывает проведение оплаты доставочного заказа, в составе которого есть крепкий алкоголь
        /// </summary>
        internal void EnsureNoStrongAlcoholInDeliveryOrder(IOrder order, Core.LocalConfigs.Config config)
        {
            // Orders that are not delivery orders are never blocked here.
            if (!order.IsDeliveryOrder())
            {
                return;
            }

            // The result is a list, so cocktail liquor rows can be appended to it when tech-card
            // mode is on.
            var alcoholTypes = deps.OpenForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos()
                .WhereUsedInPlugin();
            if (config.IsCocktailsByTechCard)
            {
                // напитки по ТТК учитываются так же, как и чистые порции
                alcoholTypes.AddRange(deps.OpenForBottlingDbOperations.Value
                    .GetCocktailLiquorMenuItemProductInfos().WhereUsedInPlugin());
            }

            // Only strong alcohol and cocktail liquor rows mark a dish as forbidden. The key is (menu
            // item, size), with a null size for unsized items.
            var usedDishes = alcoholTypes
                .Where(row => row.AlcoholProductType is AlcoholProductType.StrongAlcohol or AlcoholProductType.CocktailLiquor)
                .Select(row => (MenuItemId: row.MenuItemId, SizeId: row.SizeId))
                .ToHashSet();
            // Deleted rows are skipped and the item's size id forms the key, so an unsized item
            // matches rows with a null size. Two rows of the same dish give one name because of
            // Distinct.
            var cocktailNames = order.Items.OfType<IOrderProductItem>()
                .Where(item => item is {Deleted: false} && usedDishes.Contains(
                    (item.Product.Id, ((IOrderCookingItem)item).Size?.Id)))
                .Select(item => item.Product.Name).Distinct().ToList();
            if (!cocktailNames.Any())
            {
                return;
            }

            // The names are logged plainly, while the user message wraps each one, e.g. "[A],
            // [B]".
            deps.Log.Value.Warn($"Strong alcohol in delivery order {order.Number} ({order.Id}, {order.OrderType?.OrderServiceType}): " +
                string.Join(", ", cocktailNames) + ". Payment is cancelled.");
            throw new OperationCanceledException(string.Format(UIResources.StrongAlcoholDeliveryOrderForbidden,
                string.Join(", ", cocktailNames.Select(x => "[" + x + "]"))));
        }
        
        /// <summary>
        /// Обработка акцизного алкоголя
        /// </summary>
        internal List<StrongAlcoholProduct> ProcessStrongAlcoholProductsIntoClosed(
            ChequeTask chequeTask, ICashRegisterInfo device, IOrder order, IViewManager viewManager,
            out ChequeTaskData? chequeTaskDataOut)
        {
            // Set to null first so that every exit before the register checks pass reports that no
            // cheque data exists.
            chequeTaskDataOut = null;

            // Becomes true once closed volumes are recorded inside the try. While it is false, the
            // finally block records them itself if products were already obtained.
            var exceptionIsNotHappened = false;

            // уже записанные ранее чистые порции
            var recordedPurePortions = new List<StrongAlcoholProduct>();

            // Готовим данные для отправления
            ChequeTaskData? chequeTaskData = null;
            // Filled only on the refund path and passed to the recording in the finally block.
            var orderSaleDataToWriteOff = (List<(IOrderSaleDataEntityItem Sale, bool IsFullOrderSale)>?)null;

            var strongAlcoholProducts = new List<StrongAlcoholProduct>();
            var isRefund = chequeTask.IsRefund;

            try
            {
                deps.Log.Value.Info($"Started {nameof(ProcessStrongAlcoholProductsIntoClosed)}. IsRefund = {isRefund}");

                // For a storno order, sale data is moved from the storned order first, so the
                // reads below see it under this order's id.
                if (order.StornedOrderId is { } stornedOrderId)
                {
                    TransferOrderSaleData(stornedOrderId, order.Id);
                }

                // A virtual register cannot supply fiscal data, so payment is cancelled.
                if (device.IsVirtual)
                {
                    throw new OperationCanceledException(string.Format(UIResources.VirtualFiscalError, device.Name));
                }

                // если данные ККТ недоступны, обработка в УТМ пропускается
                if (!deps.StrongAlcoholOperations.Value.TryGetCashRegisterData(device, null,
                        out var chequeNumber, out var sessionNumber, out var deviceNumber, out var fiscalizationStatus))
                {
                    deps.Log.Value.Info("Cash register data unavailable — skipping UTM processing, braratroFront will handle the connection error.");
                    // Returns an empty list with a null out value, which makes
                    // ProcessStrongAlcohol stop quietly.
                    return strongAlcoholProducts;
                }

                // A fiscalization status of 2 cancels payment with the session-expired message.
                if (fiscalizationStatus == 2)
                {
                    throw new OperationCanceledException(string.Format(UIResources.SessionExpired, device.Name));
                }

                deps.Log.Value.Info(
                    $"Retrieved cheque number: {chequeNumber}, device number: {deviceNumber}, shift: {sessionNumber}");

                // A zero cheque number, zero session number or empty serial number means the
                // register data is unusable, and each case cancels with its own message.
                if (chequeNumber == 0)
                {
                    throw new OperationCanceledException(
                        string.Format(UIResources.CouldNotGetFiscalChequeNumber, device.Name));
                }

                if (sessionNumber == 0)
                {
                    throw new OperationCanceledException(
                        string.Format(UIResources.CouldNotGetFiscalSessionNumber, device.Name));
                }

                if (string.IsNullOrEmpty(deviceNumber))
                {
                    throw new OperationCanceledException(
                        string.Format(UIResources.CouldNotGetFiscalSerialNumber, device.Name));
                }

                // The cheque data uses the number read plus one, e.g. 41 read gives 42.
                chequeNumber += 1;
                // An unset OperationTime falls back to the current local time.
                var chequeDateTime = chequeTask.OperationTime == default ? DateTime.Now : chequeTask.OperationTime;

                // Подготовка получения заказа
                chequeTaskData = new ChequeTaskData(order.Number, chequeNumber, chequeDateTime, deviceNumber,
                    sessionNumber, device.Id);
                // Published only after every register check has passed.
                chequeTaskDataOut = chequeTaskData;

                deps.Log.Value.Info(
                    $"ChequeTaskData sessionNumber: {chequeTaskData.SessionNumber}, " +
                    $"chequeDateTime: {chequeTaskData.ChequeDateTime}, chequeNumber: {chequeTaskData.ChequeNumber}, " +
                    $"deviceNumber: {chequeTaskData.DeviceNumber}, orderNumber: {chequeTaskData.OrderNumber}.");

                if (isRefund)
                {
                    // Refund products come from stored sale data for pure portions only; cocktail
                    // volumes are left to the cocktail refund.
                    var (refundProducts, refundOrderSaleData) =
                        BuildRefundProductsFromOrderSaleData(order, chequeTask.Sales, isCocktailsVolume: false);
                    orderSaleDataToWriteOff = refundOrderSaleData;

                    // The refund stops only when both products and sale rows are empty; sale rows
                    // alone still go on to be recorded.
                    if (!refundProducts.Any())
                    {
                        if (orderSaleDataToWriteOff == null || !orderSaleDataToWriteOff.Any())
                        {
                            deps.Log.Value.Info("No UTM strong alcohol products found to refund.");
                            return strongAlcoholProducts;
                        }
                    }

                    // Получение акцизных марок, которые уже отправлены в УТМ
                    var (sentProducts, productsWithErrorsInTosend) =
                        deps.StrongAlcoholOperations.Value.GetSentToUtmStrongAlcoholProducts(refundProducts, chequeTaskData, isRefund: true);
                    // Only products confirmed as sent are kept; failed stamps are collected
                    // separately.
                    strongAlcoholProducts = sentProducts;

                    // Successful refunds are recorded before failed stamps are reported, so the
                    // error below does not lose them, and the flag stops the finally block from
                    // recording twice.
                    SetSentToUtmClosedVolumes(strongAlcoholProducts, orderSaleDataToWriteOff, order.Id, chequeTaskData, true);
                    exceptionIsNotHappened = true;

                    if (productsWithErrorsInTosend.Any())
                    {
                        throw new OperationCanceledException(
                            string.Format(UIResources.UtmExciseStampsReturnError,
                                string.Join(", ", productsWithErrorsInTosend.Values.Distinct())));
                    }

                    return strongAlcoholProducts;
                }
                else
                {
                    // Only menu items marked IsUse count toward the sale.
                    var usedStrongAlcoholItems = deps.OpenForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos()
                        .Where(x => x.IsUse).ToList();
                    var requiredSaleVolumes = BuildRequiredSaleVolumes(order, usedStrongAlcoholItems, chequeTask.Sales,
                        ignoreIsUse: false);
                    // Sale data with a positive closed volume marks portions already written off
                    // for this order, e.g. by an earlier payment attempt.
                    var outOrderSaleData = deps.OrderSaleDataOperations.Value.GetOrderSaleData(order.Id)
                        .Where(x => x.ClosedVolume > 0).ToList();
                    
                    if (!requiredSaleVolumes.Any() && !outOrderSaleData.Any())
                    {
                        deps.Log.Value.Info("No strong alcohol (pure portions) found in order.");
                        return strongAlcoholProducts;
                    }

                    if (outOrderSaleData.Any())
                    {
                        // возвращает крепкий алкоголь, удалённый из заказа
                        if (ReturnPurePortionsNotInOrder(order, outOrderSaleData, usedStrongAlcoholItems, chequeTaskData))
                        {
                            outOrderSaleData = deps.OrderSaleDataOperations.Value.GetOrderSaleData(order.Id)
                                .Where(x => x.ClosedVolume > 0).ToList();
                        }

                        // Already recorded portions are turned into products, so the caller's
                        // rollback also covers them.
                        recordedPurePortions = outOrderSaleData
                            .Select(x => new StrongAlcoholProduct(x.ProductId, x.MenuItemId, x.ExciseStamp, null, x.ClosedVolume, 0m))
                            .ToList();
                        // Drops the volumes already covered by recorded sale data, leaving only
                        // what still has to be written off.
                        requiredSaleVolumes = GetNotWrittenOffSaleVolumes(requiredSaleVolumes, outOrderSaleData, false);
                        if (!requiredSaleVolumes.Any())
                        {
                            deps.Log.Value.Info($"Pure portions already recorded ({outOrderSaleData.Count} entries) — nothing more to send to UTM.");
                            exceptionIsNotHappened = true;
                            // All volume is already recorded, so nothing is sent; the recorded
                            // portions are still returned for a possible rollback.
                            return recordedPurePortions;
                        }
                        deps.Log.Value.Info($"Pure portions already recorded ({outOrderSaleData.Count} entries); writing off only the rest: " +
                            string.Join(", ", requiredSaleVolumes.Select(x => $"{x.MenuItemId}/{x.OrderItemId}: {x.RequiredMl} ml")));
                    }

                    // Zero sale sums and config errors are checked before anything is sent, so
                    // these failures leave UTM untouched.
                    EnsureNonZeroSaleSums(requiredSaleVolumes, order, usedStrongAlcoholItems);
                    var configErrors = deps.ConfigService.Value.GetConfig().GetStrongAlcoholConfigErrors();
                    if (configErrors.Any())
                    {
                        throw new OperationCanceledException(string.Join(Environment.NewLine, configErrors));
                    }

                    // Sends the remaining volumes to UTM through the retry loop and gets back the
                    // products written off.
                    strongAlcoholProducts = ProcessSaleWithRetryLoop(requiredSaleVolumes, order, chequeTaskData, viewManager, false);

                    // Sale data is null on the sale path; only the refund path supplies rows to
                    // write off.
                    SetSentToUtmClosedVolumes(strongAlcoholProducts, null, order.Id, chequeTaskData, false);
                    exceptionIsNotHappened = true;

                    if (recordedPurePortions.Any())
                    {
                        // Recorded and newly sent portions are returned together, so a cocktail
                        // failure rolls back both.
                        return recordedPurePortions.Concat(strongAlcoholProducts).ToList();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellations keep their user-facing message.
                throw;
            }
            catch (InvalidOperationException ex)
            {
                // Invalid operations become cancellations with the same message.
                throw new OperationCanceledException(ex.Message, ex);
            }
            catch (Exception ex)
            {
                // Other errors are logged and shown as a plugin notification, then turned into a
                // generic cancellation.
                deps.Log.Value.Error("Fatal error in ChequeTaskProcessor.ProcessStrongAlcoholProductsIntoClosed", ex);
                deps.PluginOperations.Value.AddErrorMessage($"{UIResources.ErrorInRunningProcessToSendDocumentsToUtm} {ex.Message}", UIResources.NotificationStrongAlcoholPluginName);
                throw new OperationCanceledException(UIResources.ErrorInRunningProcessToSendDocumentsToUtm);
            }
            finally
            {
                // When an exception came after products were obtained but before recording, the
                // finally block still stores their closed volumes, using the refund rows if there
                // are any.
                if (!exceptionIsNotHappened && strongAlcoholProducts.Any() && chequeTaskData is not null)
                {
                    SetSentToUtmClosedVolumes(strongAlcoholProducts, orderSaleDataToWriteOff, order.Id, chequeTaskData, isRefund);
                }
            }

            // Reached by the sale path when no portions had been recorded earlier.
            return strongAlcoholProducts;
        }
    }
}
