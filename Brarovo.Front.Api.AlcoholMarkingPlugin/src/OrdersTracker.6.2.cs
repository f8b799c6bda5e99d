/*
 * Reverses the closed alcohol volumes of an order. Positive closed volumes are summed per excise
 * stamp, product, menu item and cash register, a till is resolved for each group, and each group
 * becomes one product with a negative volume. Every such product is sent on its own, and the send
 * errors are gathered and raised together as one OperationCanceledException. Even after a failure,
 * the finally block books the products that were sent as closed and updates the order's sale data
 * for them, so a partial run still records what succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Device;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    /// <summary>
    /// Отслеживает состояние заказов и выполняет операции, связанные с отслеживаемой инфраструктурой
    /// </summary>
    public partial class OrdersTracker : IDisposable
    {
        /// <summary>
        /// Throws OperationCanceledException for every failure it reports to the caller. Returns
        /// quietly when the order has no positive closed volume.
        /// </summary>
        private void ReturnClosedOrderVolumes(IList<IOrderSaleDataEntityItem> orderSaleData, Guid orderId, int orderNumber)
        {
            // Rows with zero or negative ClosedVolume are dropped. For example, two rows with the
            // same stamp, product, menu item and register and volumes 0.5 and 0.25 form one group
            // with Sum 0.75.
            var groupedItems = orderSaleData.Where(y => y.ClosedVolume > 0).GroupBy(
                    y => (y.ExciseStamp, y.ProductId, y.MenuItemId, y.CashRegisterId))
                .Select(y => (y.Key, Sum: y.Sum(z => z.ClosedVolume)))
                .ToList();

            if (!groupedItems.Any())
            {
                return;
            }

            log.Value.Info($"Started {nameof(ReturnClosedOrderVolumes)} of order id '{orderId}', number '{orderNumber}'.");

            ICashRegisterInfo cashRegisterInfo = null;
            ChequeTaskData chequeData = null;
            // One timestamp is taken before the loop, so every cheque built in this call carries
            // the same date and time.
            var chequeDateTime = DateTime.Now;
            var transformedItems = new List<(ChequeTaskData ChequeTaskData, StrongAlcoholProduct StrongAlcoholProduct)>();

            foreach ((var key, var sum) in groupedItems)
            {
                // The resolved till and its cheque data are reused while consecutive groups share
                // the register id. They are looked up again only when the id changes.
                if (cashRegisterInfo is null || cashRegisterInfo.Id != key.CashRegisterId)
                {
                    cashRegisterInfo = key.CashRegisterId.HasValue
                        ? PluginContext.Operations.TryGetCashRegisterInfoById(key.CashRegisterId.Value)
                        : null;
                    if (cashRegisterInfo is null)
                    {
                        // When there is no stored register id, or it does not resolve, the till is
                        // taken from the point of sale linked to the product's cooking place type.
                        cashRegisterInfo = GetCashRegisterByProduct(key.ProductId);
                    }
                    if (cashRegisterInfo is null)
                    {
                        // A group with no till at all is skipped, and its volume is not returned.
                        continue;
                    }
                    // A virtual till aborts the whole return before anything is sent.
                    if (cashRegisterInfo.IsVirtual)
                    {
                        throw new OperationCanceledException(string.Format(UIResources.VirtualFiscalReturnError, cashRegisterInfo.Name));
                    }
                    if (!strongAlcoholOperations.Value.TryGetCashRegisterData(cashRegisterInfo, null, out int sessionNumber, out int kktNumber, out string kktSerialNumber, out int? frontZNumber))
                    {
                        throw new OperationCanceledException(string.Format(UIResources.CouldNotGetCashRegister));
                    }
                    chequeData = new ChequeTaskData(orderNumber, sessionNumber, chequeDateTime, kktSerialNumber, kktNumber, cashRegisterInfo.Id);
                }
                // The negated sum marks the item as a return, so a Sum of 0.75 is sent as -0.75.
                var model = new StrongAlcoholProduct(key.ProductId, key.MenuItemId, key.ExciseStamp, (string)null, -sum, null);
                transformedItems.Add((chequeData, model));
            }
            // The call fails only when no group found a till and so nothing was collected.
            if (!transformedItems.Any())
            {
                throw new OperationCanceledException(string.Format(UIResources.CouldNotGetCashRegister));
            }
            var successSentProducts = new List<(ChequeTaskData ChequeTaskData, StrongAlcoholProduct StrongAlcoholProduct)>();
            try
            {
                // The key leaves out the register, so errors for the same stamp, product and menu
                // item on different tills are joined into one entry separated by ", ".
                var errorsDict = new Dictionary<(string ExciseStamp, Guid ProductId, Guid MenuItemId), string>();
                // Items are sent one at a time, so one rejected item does not stop the others. An
                // item counts as sent when the call returns any product for it.
                foreach (var item in transformedItems)
                {
                    (var strongAlcoholProducts, var sendProductErrorsDict) = strongAlcoholOperations.Value.GetSentToUtmStrongAlcoholProducts(new List<StrongAlcoholProduct>() { item.StrongAlcoholProduct }, item.ChequeTaskData, true);
                    if (strongAlcoholProducts.Any())
                    {
                        successSentProducts.Add(item);
                    }
                    if (sendProductErrorsDict.Any())
                    {
                        foreach (var error in sendProductErrorsDict)
                        {
                            var key = (error.Key.ExciseStamp, error.Key.ProductId, error.Key.MenuItemId);
                            if (errorsDict.ContainsKey(key))
                            {
                                errorsDict[key] += ", " + error.Value;
                            }
                            else
                            {
                                errorsDict.Add(key, error.Value);
                            }
                        }
                    }
                }
                if (errorsDict.Any())
                {
                    // Distinct keeps a message that was repeated across keys from appearing twice.
                    throw new OperationCanceledException(string.Format(UIResources.UtmExciseStampsReturnError, string.Join(", ", errorsDict.Values.Distinct())));
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (InvalidOperationException e)
            {
                // The exception is wrapped so the caller only ever sees
                // OperationCanceledException, and the original message is kept.
                throw new OperationCanceledException(e.Message, e);
            }
            catch (Exception e)
            {
                // Any other exception is logged, shown to the user as a notification, and replaced
                // by a generic message.
                log.Value.Error($"Fatal error in {nameof(OrdersTracker)}.{nameof(ReturnClosedOrderVolumes)}", e);
                PluginContext.Operations.AddErrorMessage(UIResources.ErrorInRunningProcessToSendDocumentsToUtm + " " + e.Message, UIResources.NotificationStrongAlcoholPluginName);
                throw new OperationCanceledException(UIResources.ErrorInRunningProcessToSendDocumentsToUtm);
            }
            finally
            {
                // This runs on both success and failure, so items already accepted are still
                // booked as closed.
                if (successSentProducts.Any())
                {
                    // Sent items are regrouped by their cheque fields, so ProcessVolumesIntoClosed
                    // is called once per cheque instead of once per item.
                    var groupedProducts = successSentProducts.GroupBy(x => (x.ChequeTaskData.ChequeNumber, x.ChequeTaskData.ChequeDateTime, x.ChequeTaskData.DeviceNumber, x.ChequeTaskData.OrderNumber, x.ChequeTaskData.SessionNumber, x.ChequeTaskData.CashRegisterId))
                        .Select(x => (new ChequeTaskData(x.Key.OrderNumber, x.Key.ChequeNumber, x.Key.ChequeDateTime, x.Key.DeviceNumber, x.Key.SessionNumber, x.Key.CashRegisterId), x.Select(y => y.StrongAlcoholProduct))).ToList();
                    foreach (var item in groupedProducts)
                    {
                        strongAlcoholOperations.Value.ProcessVolumesIntoClosed(item.Item2.ToList(), item.Item1, true);
                    }
                    // The original rows are matched by stamp, menu item and product only, so every
                    // positive row of a matched group is actualized, whatever its register.
                    var processedOrderItems = orderSaleData.Where(y => y.ClosedVolume > 0 && successSentProducts.Any(z => z.StrongAlcoholProduct.ExciseStamp == y.ExciseStamp && z.StrongAlcoholProduct.MenuItemId == y.MenuItemId && z.StrongAlcoholProduct.ProductId == y.ProductId)).ToList();
                    ActualizeOrderSaleData(orderId, processedOrderItems);
                }
            }
        }

        private ICashRegisterInfo GetCashRegisterByProduct(Guid productId)
        {
            var product = PluginContext.Operations.TryGetProductById(productId);
            // Both lookups may give null, and a missing product or point of sale makes the method
            // return null.
            return PluginContext.Operations.TryGetPointOfSaleByCookingPlaceType(product?.CookingPlaceType)?.CashRegister;
        }
    }
}
