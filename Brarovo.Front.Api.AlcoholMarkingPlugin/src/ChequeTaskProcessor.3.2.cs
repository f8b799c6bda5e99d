/*
 * Once strong-alcohol products have been sent to UTM successfully, records them as payment or
 * refund data for the order and moves their volumes into closed. Any exception is logged and shown
 * to the user rather than rethrown.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using AlcoholMarkingPlugin.Common.Interfaces;
    using AlcoholMarkingPlugin.Core;
    using AlcoholMarkingPlugin.Data.Dto;
    using AlcoholMarkingPlugin.Data.Interfaces;
    using AlcoholMarkingPlugin.Localization;
    using Devices;

    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        private void SetSentToUtmClosedVolumes(List <StrongAlcoholProduct> successSentProducts,
            List <(IOrderSaleDataEntityItem orderSaleDataItem, bool changeQuantity)> orderSaleDataRefund, Guid orderId,
            ChequeTaskData chequeTaskData, bool isRefund)
        {
            try
            {
                // An empty list returns at once, so nothing is recorded and no volumes are closed.
                if (!successSentProducts.Any())
                {
                    return;
                }

                if (isRefund)
                {
                    // Keeps only refund entries that match some sent product with a volume on
                    // excise stamp, menu item and product; unmatched entries are left unrecorded.
                    SetOrderSaleDataRefund(orderSaleDataRefund
                        .Where(ord => successSentProducts.Any(ssp =>
                            ssp.Volume.HasValue && ssp.ExciseStamp == ord.orderSaleDataItem.ExciseStamp &&
                            ssp.MenuItemId == ord.orderSaleDataItem.MenuItemId &&
                            ssp.ProductId == ord.orderSaleDataItem.ProductId)).ToList());
                }
                else
                {
                    // The payment path records every sent product, using the cheque's time and
                    // cash register.
                    SetOrderSaleDataPayment(successSentProducts, orderId, chequeTaskData.ChequeDateTime, false, chequeTaskData.CashRegisterId, false);
                }

                // Runs after either recording branch, so volumes are closed only once sale data is
                // written.
                strongAlcoholOperations.Value.ProcessVolumesIntoClosed(successSentProducts, chequeTaskData, isRefund);
            }
            catch (Exception e)
            {
                // Errors are swallowed here, so the caller carries on even when recording or
                // closing fails.
                log.Value.Error($"Error while sending strong alcohol products into server, BackOffice", e);
                PluginContext.Operations.AddErrorMessage(
                    UIResources.ErrorWhileSendingClosedOrderVolumeToServer + " " + e.Message,
                    UIResources.NotificationStrongAlcoholPluginName, null);
            }
        }
    }
}
