/*
 * Reverses alcohol volumes that an order had already written off as closed, by sending negative
 * quantities to the UTM through the strong alcohol operations and then recording what went
 * through. Positive closed volumes are summed per excise stamp, product, menu item and cash
 * register, and each sum gets cheque data from a resolved register before being sent on its own.
 * Errors per stamp are merged and raised as one OperationCanceledException. A finally block still
 * books the sends that succeeded and actualizes the matching order sale rows, so partial success
 * is kept even when the call throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.Data.Device;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    static class ClosedOrderReturnProcessor
    {
        /// <summary>
        /// Callers should treat OperationCanceledException as the failure signal: a virtual
        /// register, unreadable register data, no register for any group, and send errors all end
        /// that way.
        /// </summary>
        internal static void ReturnClosedOrderVolumes(
            IList<IOrderSaleDataEntityItem> orderSaleData,
            Guid orderId,
            int orderNumber,
            IPluginOperations pluginOperations,
            IStrongAlcoholOperations strongAlcoholOperations,
            IOrderSaleDataDbOperations orderSaleDataDb,
            IOpenForBottlingDbOperations openForBottlingDb,
            ILogAlcoholMarkingPlugin log)
        {
            // Example: two rows for one stamp, product, menu item and register with closed volumes
            // 0.5 and 0.25 become one entry summing to 0.75. Rows with zero or negative closed
            // volume are dropped, and if nothing remains the method returns without logging.
            var closedVolumes = orderSaleData
                .Where(y => y.ClosedVolume > 0)
                .GroupBy(y => (y.ExciseStamp, y.ProductId, y.MenuItemId, y.CashRegisterId))
                .Select(y => (y.Key, y.Sum(z => z.ClosedVolume)))
                .ToList();
            if (!closedVolumes.Any())
                return;
            log.Info($"Started {nameof(ReturnClosedOrderVolumes)} of order id '{orderId}', number '{orderNumber}'.");
            ICashRegisterInfo cashRegister = null;
            ChequeTaskData currentChequeTaskData = null;
            // One timestamp is shared by every cheque built in this call.
            var now = DateTime.Now;
            var chequeTasks = new List<(ChequeTaskData chequeTaskData, StrongAlcoholProduct returnedProduct)>();
            foreach (var closedVolume in closedVolumes)
            {
                // The register and its cheque data are reused while consecutive groups resolve to
                // the same register id. A different id, or a previous group that found no
                // register, leads to a fresh lookup and a new ChequeTaskData.
                if (cashRegister == null || cashRegister.Id != closedVolume.Key.CashRegisterId)
                {
                    cashRegister = closedVolume.Key.CashRegisterId != null
                        ? pluginOperations.TryGetCashRegisterInfoById(closedVolume.Key.CashRegisterId.Value)
                        : null;
                    // When the group has no register id or the lookup finds nothing, the register
                    // is taken from the point of sale serving the product's cooking place type.
                    if (cashRegister == null)
                        cashRegister = GetCashRegisterByProduct(closedVolume.Key.ProductId, pluginOperations);
                    // A group with no resolvable register is skipped, and its volume is not
                    // returned.
                    if (cashRegister == null)
                        continue;
                    // A virtual register aborts the whole call before anything is sent.
                    if (cashRegister.IsVirtual)
                        throw new OperationCanceledException(string.Format(UIResources.VirtualFiscalReturnError, cashRegister.Name));
                    var isTryGetCashRegisterData = strongAlcoholOperations.TryGetCashRegisterData(cashRegister, null,
                        out var chequeNumber, out var sessionNumber, out var orderDeviceNumber, out var registrationNumber);
                    if (!isTryGetCashRegisterData)
                        throw new OperationCanceledException(string.Format(UIResources.CouldNotGetCashRegister));
                    currentChequeTaskData = new ChequeTaskData(orderNumber, chequeNumber, now, orderDeviceNumber,
                        sessionNumber, cashRegister.Id);
                }
                // The summed volume is negated so the product is sent as a return; for example,
                // 0.75 goes out as -0.75.
                var returnedProduct = new StrongAlcoholProduct(closedVolume.Key.ProductId, closedVolume.Key.MenuItemId,
                    closedVolume.Key.ExciseStamp, null, -closedVolume.Item2, 0m);
                chequeTasks.Add((currentChequeTaskData, returnedProduct));
            }
            // The call fails only when no group found a register and so no task was collected.
            if (!chequeTasks.Any())
                throw new OperationCanceledException(string.Format(UIResources.CouldNotGetCashRegister));

            var successSentProducts = new List<(ChequeTaskData chequeTaskData, StrongAlcoholProduct returnedProduct)>();
            try
            {
                // Errors from all tasks are collected before throwing, so one failing stamp does
                // not stop the others from being sent.
                var errorStamps = new Dictionary<(string exciseStamp, Guid productId, Guid menuItemId), string>();
                foreach (var task in chequeTasks)
                {
                    Dictionary<(string exciseStamp, Guid productId, Guid menuItemId), string> errors;
                    List<StrongAlcoholProduct> result;
                    (result, errors) = strongAlcoholOperations.GetSentToUtmStrongAlcoholProducts(new List<StrongAlcoholProduct> { task.returnedProduct }, task.chequeTaskData, true);
                    if (result.Any())
                        successSentProducts.Add(task);

                    if (errors.Any())
                        foreach (var error in errors)
                        {
                            var key = (error.Key.exciseStamp, error.Key.productId, error.Key.menuItemId);
                            // Messages for the same stamp, product and menu item are joined with
                            // commas into one entry.
                            if (errorStamps.ContainsKey(key))
                                errorStamps[key] += $", {error.Value}";
                            else
                                errorStamps.Add(key, error.Value);
                        }
                }
                // A message that repeats across keys is listed only once in the thrown text.
                if (errorStamps.Any())
                    throw new OperationCanceledException(string.Format(UIResources.UtmExciseStampsReturnError, string.Join(", ", errorStamps.Values.Distinct())));
            }
            catch (OperationCanceledException)
            {
                // Rethrown unchanged, including the aggregated stamp error above.
                throw;
            }
            catch (InvalidOperationException ex)
            {
                // Wrapped so callers see the same exception type while keeping the original
                // message.
                throw new OperationCanceledException(ex.Message, ex);
            }
            catch (Exception ex)
            {
                // Unexpected failures are logged and shown to the user as a notification, then
                // raised again under a generic message.
                log.Error("Fatal error in OrdersTracker.ReturnClosedOrderVolumes", ex);
                pluginOperations.AddErrorMessage(UIResources.ErrorInRunningProcessToSendDocumentsToUtm + " " + ex.Message, UIResources.NotificationStrongAlcoholPluginName);
                throw new OperationCanceledException(UIResources.ErrorInRunningProcessToSendDocumentsToUtm);
            }
            finally
            {
                // Runs on success and on every exception path, so volumes already sent are booked
                // even when a later task failed.
                if (successSentProducts.Any())
                {
                    // Tasks whose cheque fields are all equal are merged under one rebuilt
                    // ChequeTaskData. Groups that shared a cheque therefore reach
                    // ProcessVolumesIntoClosed in a single call.
                    foreach (var add in successSentProducts.GroupBy(x => (x.chequeTaskData.ChequeNumber, x.chequeTaskData.ChequeDateTime, x.chequeTaskData.DeviceNumber, x.chequeTaskData.OrderNumber, x.chequeTaskData.SessionNumber, x.chequeTaskData.CashRegisterId))
                        .Select(x => (new ChequeTaskData(x.Key.OrderNumber, x.Key.ChequeNumber, x.Key.ChequeDateTime, x.Key.DeviceNumber, x.Key.SessionNumber, x.Key.CashRegisterId), x.Select(y => y.returnedProduct)))
                        .ToList())
                        strongAlcoholOperations.ProcessVolumesIntoClosed(add.Item2.ToList(), add.Item1, true);
                    // Original rows are matched by stamp, menu item and product only, not by
                    // register. Only rows with positive closed volume are passed on.
                    var actualErrorOrderSaleData = orderSaleData
                        .Where(y => y.ClosedVolume > 0 &&
                                    successSentProducts.Any(z => z.returnedProduct.ExciseStamp == y.ExciseStamp && z.returnedProduct.MenuItemId == y.MenuItemId &&
                                                                 z.returnedProduct.ProductId == y.ProductId))
                        .ToList();
                    OrderSaleDataActualizer.ActualizeOrderSaleData(orderId, actualErrorOrderSaleData,
                        orderSaleDataDb, log);
                }
            }
        }
        /// <summary>
        /// Определение кассы по продукту
        /// </summary>
        private static ICashRegisterInfo GetCashRegisterByProduct(Guid productId,
            IPluginOperations pluginOperations)
        {
            var product = pluginOperations.TryGetProductById(productId);
            // A missing product passes a null cooking place type, and a missing point of sale
            // yields null, which the caller treats as no register.
            return pluginOperations.TryGetPointOfSaleByCookingPlaceType(product?.CookingPlaceType)?.CashRegister;
        }
    }
}
