/*
 * Handles the strong-alcohol cocktail write-off and the common-mark sale records once a cheque has
 * been printed, and prepares an order before a correction cheque. The cocktail path checks the
 * config, the device result and the order, and decides whether the cheque refunds cocktail volume.
 * It then either adjusts saved sale data through CocktailVolumeProcessor or records a payment, and
 * afterwards blocks the volumes and reports excise status. The common-mark path either removes the
 * order's common-mark sales on a refund or creates one per eligible sale line, using numbers read
 * from the cash register result. Both after-cheque methods catch every exception, log it and raise
 * a user notification instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;
using ErrorResult = Brarovo.Front.Api.Data.Device.Results.ErrorResult;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        #region Private methods

        /// <summary>
        /// Applies a refund to stored sale data: entries with IsForRemove false are updated with
        /// their closed and cocktails volumes, and entries with IsForRemove true are deleted by Id.
        /// A null or empty list returns before anything is written or logged.
        /// </summary>
        internal void SetOrderSaleDataRefund(List<(IOrderSaleDataEntityItem OrderSaleData, bool IsForRemove)> strongAlcoholProducts)
        {
            if (strongAlcoholProducts is null || !strongAlcoholProducts.Any())
            {
                return;
            }
           
            // Each group is sent only when it has members, so the update and remove operations are
            // never called with an empty list.
            if (strongAlcoholProducts.Any(x => !x.IsForRemove))
            {
                deps.OrderSaleDataOperations.Value.UpdateOrderSaleData(strongAlcoholProducts.Where(x => !x.IsForRemove)
                    .Select(x => (x.OrderSaleData.Id, x.OrderSaleData.ClosedVolume, x.OrderSaleData.CocktailsVolume)).ToList());
            }

            if (strongAlcoholProducts.Any(x => x.IsForRemove))
            {
                deps.OrderSaleDataOperations.Value.RemoveOrderSaleData(strongAlcoholProducts.Where(x => x.IsForRemove).Select(x => x.OrderSaleData.Id).ToList());
            }

            // Builds one log line per entry and joins them into a single Info record; delete lines
            // leave out the Id but keep the other fields.
            var message = strongAlcoholProducts.Select(x => !x.IsForRemove
                ? $"Updated in db sale data, Id: {x.OrderSaleData.Id}, order id: {x.OrderSaleData.OrderId}, product id: {x.OrderSaleData.ProductId}, menu id: {x.OrderSaleData.MenuItemId}, excise stamp: {x.OrderSaleData.ExciseStamp}, cheque date: {x.OrderSaleData.ChequeDate}, closed volume: {x.OrderSaleData.ClosedVolume}, cocktails volume: {x.OrderSaleData.CocktailsVolume}"
                : $"Delete in db sale data, order id: {x.OrderSaleData.OrderId}, product id: {x.OrderSaleData.ProductId}, menu id: {x.OrderSaleData.MenuItemId}, excise stamp: {x.OrderSaleData.ExciseStamp}, cheque date: {x.OrderSaleData.ChequeDate}, closed volume: {x.OrderSaleData.ClosedVolume}, cocktails volume: {x.OrderSaleData.CocktailsVolume}");

            deps.Log.Value.Info(string.Join(Environment.NewLine, message));
        }

        /// <summary>
        /// Checks run in order (cocktail setting, device error, order lookup), and each returns
        /// before any sale data is written. The outer catch means a failure only produces a log
        /// entry and a notification, so work already saved before the exception stays in place.
        /// </summary>
        public void ProcessStrongAlcoholProductsIntoCocktails(ChequeTask chequeTask, ICashRegisterInfo device, PostResult result)
        {
            // Filled only on the refund branch; it stays null otherwise and is read only on that
            // branch.
            List<(IOrderSaleDataEntityItem OrderSaleData, bool IsForRemove)> strongSaleDataProducts = null;
            try
            {
                deps.Log.Value.Info("Started AfterDoChequeAction");

                if (!deps.ConfigService.Value.GetConfig().IsCocktailsByTechCard)
                {
                    deps.Log.Value.Info("Use into cocktails setting is off.");
                    return;
                }

                // A failed fiscal result writes nothing off, and the user is told which device
                // failed.
                if (result is ErrorResult errorResult)
                {
                    deps.Log.Value.Info("AfterDoChequeAction: received error in cash register result: '" + device.Name + "'. " + errorResult.Message);
                    deps.PluginOperations.Value.AddErrorMessage(string.Format(UIResources.FiscalDataError, device.Name), UIResources.NotificationStrongAlcoholPluginName);
                    return;
                }

                var order = deps.PluginOperations.Value.TryGetOrderById(chequeTask.OrderId);
                if (order is null)
                {
                    return;
                }

                var unsentProducts = GetStrongAlcoholProducts(chequeTask, order, true);

                // Product ids of cheque lines whose transfer type is allowed; below they are
                // matched against the MenuItemId of saved sale data.
                var refundedMenuItemIds = chequeTask.Sales.Where(x => x.TransferType.IsAllowedChequeTransferType()).Select(x => x.ProductId).Distinct().ToList();
                // Counts as a cocktail refund only when all three hold. Example: a refund cheque
                // for product P, with stored sale data for P whose CocktailsVolume is 0.05, takes
                // the refund branch. If every stored CocktailsVolume for P is 0, isRefund is false
                // and the cheque goes through the payment branch.
                var isRefund = chequeTask.IsRefund
                               && refundedMenuItemIds.Any()
                               && deps.OrderSaleDataOperations.Value.GetOrderSaleData(chequeTask.OrderId).Any(x => x.CocktailsVolume > 0 && refundedMenuItemIds.Contains(x.MenuItemId));

                // On the refund branch the method continues even when no unsent products were
                // found, because stored sale data may still need adjusting.
                if (!isRefund && (unsentProducts == null || !unsentProducts.Any()))
                {
                    deps.Log.Value.Info("AfterDoCheck -> No strong alcohol data found to process cocktails volume!");
                    return;
                }

                List<StrongAlcoholProduct> strongProduct;
                if (isRefund)
                {
                    (strongProduct, strongSaleDataProducts) = GetStrongAlcoholProductsForRefund(unsentProducts, order, true);
                    if (!strongProduct.Any() && !strongSaleDataProducts.Any())
                    {
                        deps.Log.Value.Info("No unsent to UTM strong alcohol products found.");
                        return;
                    }
                }
                else
                {
                    strongProduct = GetUnprocessedStrongAlcoholProducts(unsentProducts, order, true);
                    if (!strongProduct.Any())
                    {
                        deps.Log.Value.Info("No written off into cocktail strong alcohol products found.");
                        return;
                    }
                }

                // An unset OperationTime is replaced by the current time, and this single value is
                // used for the payment record, the volume block and the excise status.
                var chequeDateTime = chequeTask.OperationTime == default ? DateTime.Now : chequeTask.OperationTime;
                if (isRefund)
                {
                    // Refunded volumes are handed to the processor together with the sale data
                    // entries to update or remove.
                    deps.CocktailVolumeProcessor.Value.ProcessRefundVolumes(strongSaleDataProducts, order.Id, strongProduct);
                }
                else
                {
                    // Narrows the list through the processor with isRefund false; a sale is
                    // recorded only if products remain after that.
                    strongProduct = GetUnReturnedCocktailProducts(strongProduct, order.Id, device.Id, chequeDateTime, false);
                    if (strongProduct.Any())
                    {
                        SetOrderSaleDataPayment(strongProduct, order.Id, chequeDateTime, true, device.Id, false);
                    }
                }

                if (strongProduct.Any())
                {
                    // Pairs each excise stamp with its volume divided by 1000. The cast to decimal
                    // comes before the division, so 50 becomes 0.05 rather than 0, and a missing
                    // volume gives 0.
                    var cocktailsVolumes = strongProduct.Select(x => (x.ExciseStamp, (decimal) x.Volume.GetValueOrDefault() / 1000)).ToList();
                    // The open-for-bottling products whose excise stamps match are read before the
                    // volumes are blocked; it is this list that is reported to the server.
                    var products = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts().Where(x => cocktailsVolumes.Any(y => y.ExciseStamp == x.ExciseStamp)).ToList();
                    deps.OpenForBottlingDbOperations.Value.BlockStrongAlcoholCocktailVolumes(cocktailsVolumes, chequeDateTime);
                    // A refund reports the stamp as not applied, and a sale reports it as
                    // transferred for processing.
                    deps.StrongAlcoholOperations.Value.SendExciseStatusDataToServer(
                        products,
                        chequeDateTime, isRefund
                            ? ExciseStatus.EmitiedExciseStampNotApplied
                            : ExciseStatus.TransferredForProcessing);
                }

                deps.Log.Value.Info("Cocktails volumes are successfully written off locally in plugin.");
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error("Error in ChequeTaskProcessor.AfterDoChequeAction", ex);
                deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorWhileProcessingDataIntoCocktails, UIResources.NotificationStrongAlcoholPluginName);
            }
        }

        /// <summary>
        /// Thin pass-through to CocktailVolumeProcessor, kept so the call site reads the same as
        /// the other helpers.
        /// </summary>
        private List<StrongAlcoholProduct> GetUnReturnedCocktailProducts(List<StrongAlcoholProduct> unsentProducts, Guid orderId, Guid deviceId, DateTime chequeDateTime, bool isRefund)
        {
            return deps.CocktailVolumeProcessor.Value.GetUnReturnedCocktailProducts(unsentProducts, orderId, deviceId, chequeDateTime, isRefund);
        }

        /// <summary>
        /// Runs only when direct document submission is enabled and the order exists. A refund
        /// cheque deletes the order's stored common-mark sales. Any other cheque creates a
        /// common-mark sale for each sale line that matches an item in the order's
        /// CommonMarkAlcoholMarkingPlugin external data.
        /// </summary>
        internal void ProcessCommonMark(ChequeTask chequeTask, ICashRegisterInfo device, PostResult result)
        {
            try
            {
                deps.Log.Value.Info($"Started {nameof(ProcessCommonMark)}. {nameof(chequeTask)}.{nameof(chequeTask.IsRefund)} = [{chequeTask.IsRefund}]");
                var config = deps.ConfigService.Value.GetConfig();
                if (!config.IsUseDirectOsuDocumentSubmission)
                {
                    return;
                }

                var order = deps.PluginOperations.Value.TryGetOrderById(chequeTask.OrderId);
                if (order is null)
                {
                    return;
                }
                
                // If the register data can't be read, the method stops only for an ErrorResult.
                // Otherwise it carries on with whatever the out values hold, which the zero check
                // below then warns about.
                if (!deps.StrongAlcoholOperations.Value.TryGetCashRegisterData(device, result, out var chequeNumber, out var sessionNumber, out var registerNumber,
                    out var checkNumber))
                {
                    if (result is ErrorResult er)
                    {
                        deps.Log.Value.Info("ProcessCommonMark: received error in cash register result. " + er.Message);
                        return;
                    }
                }

                if (chequeTask.IsRefund)
                {
                    // Every stored common-mark sale of this order is removed, not only those
                    // matching the cheque's lines.
                    var commonMarkRefundItems = deps.CommonMarkOperations.Value.GetCommonMarkSales()
                        .Where(c => c.OrderId == order.Id);

                    foreach (var commonSaleSale in commonMarkRefundItems)
                    {
                        // A failed removal of one sale is logged as a warning so the rest are
                        // still attempted; any other exception type reaches the outer catch.
                        try
                        {
                            // Removal is keyed by GTIN, product, amount, order and session number;
                            // the cheque number is not passed.
                            deps.CommonMarkOperations.Value.RemoveCommonMarkSale(commonSaleSale.Gtin, commonSaleSale.ProductId, commonSaleSale.Amount,
                                chequeTask.OrderId, sessionNumber.ToString());
                        }
                        catch (Core.Exceptions.DbRemoveCommonMarkSaleException ex)
                        {
                            deps.Log.Value.Warn("Cant remove commonSale: " + ex.Message);
                        }
                    }

                    return;
                }

                var orderCommonMarkExternalData = deps.PluginOperations.Value.TryGetOrderExternalDataByKey(order, "CommonMarkAlcoholMarkingPlugin");
                deps.Log.Value.Info($"ExternalData {nameof(ProcessCommonMark)}: orderId = [{chequeTask.OrderId}]; orderCommonMarkExternalData = [{orderCommonMarkExternalData}]");
                // Parses the external data stored under the plugin key into the common-mark item
                // list; with no items there is nothing to record.
                var orderCommonMarkInfo = OrderExtensions.ReadOrderExternalData<OrderCommonMarkInfoJson>(order, orderCommonMarkExternalData, "CommonMarkAlcoholMarkingPlugin");
                if (!orderCommonMarkInfo.Items.Any())
                {
                    return;
                }

                // Zero cheque or session numbers are only warned about; the sales are still
                // created with "0" as those numbers.
                if (chequeNumber == 0 || sessionNumber == 0)
                {
                    deps.Log.Value.Warn($"ChequeNumber is {chequeNumber}. SessionNumber is {sessionNumber}.");
                }

                foreach (var sale in chequeTask.Sales)
                {
                    // A sale line is matched to the first common-mark item with the same product
                    // id, and lines with no match are skipped silently.
                    var matchCommonMarkItem = orderCommonMarkInfo.Items.FirstOrDefault(i => i.ProductId == sale.ProductId);
                    if (matchCommonMarkItem != null)
                    {
                        var amount = sale.Amount ?? 0;
                        // Fractional amounts are skipped: 2.0 passes, while 1.5 is logged and
                        // skipped. A null amount becomes 0 and passes this check.
                        if (amount != Math.Truncate(amount))
                        {
                            deps.Log.Value.Warn($"Amount of sale with product id [{sale.ProductId}] = {amount} is not integer.");
                            continue;
                        }

                        if (sale.Ffd12 is null)
                        {
                            deps.Log.Value.Warn($"Ffd12 is null for ChequeSale with product id [{sale.ProductId}]");
                            continue;
                        }

                        // The product group comes from the product's outer EAN code, looked up in
                        // the configured HS code groups. If either the code or the group is
                        // missing, the line is skipped with the same warning.
                        var outerEanCode = deps.PluginOperations.Value.TryGetProductById(sale.ProductId)?.OuterEconomicActivityNomenclatureCode?.OuterEanCode;
                        string groupCode = null;

                        if (!string.IsNullOrWhiteSpace(outerEanCode))
                        {
                            groupCode = config.HsCodeGroups.GetProductGroupByHsCode(outerEanCode);
                        }

                        if (string.IsNullOrWhiteSpace(groupCode))
                        {
                            deps.Log.Value.Warn($"OuterEconomicActivityNomenclatureCode of sale with product id [{sale.ProductId}] is empty.");
                            continue;
                        }

                        // An unset OperationTime is again replaced by the current time, and the
                        // group code found above is stored with the sale.
                        deps.CommonMarkOperations.Value.CreateCommonMarkSale(matchCommonMarkItem.Gtin, matchCommonMarkItem.ProductId, sale.Amount ?? 0,
                            chequeTask.OperationTime == default ? DateTime.Now : chequeTask.OperationTime, chequeTask.OrderId, chequeNumber.ToString(),
                            sessionNumber.ToString(), groupCode);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining lines and shows a notification under the
                // common-mark plugin name.
                deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorWhileProcessCommonMark, UIResources.NotificationCommonMarkPluginName);
                deps.Log.Value.Error("Error while ProcessCommonMark.", ex);
            }
        }

        #endregion

        #region IChequeTaskProcessor

        /// <summary>
        /// Fills the draught beer, packed beer and common-mark external data when the order is
        /// found. Strong alcohol correction handling runs only if it is enabled and
        /// ContinueStrongAlcoholProcessing agrees. The marking result is returned in every case,
        /// even if the order lookup or those branches did nothing.
        /// </summary>
        public BeforeDoChequeActionResult BeforeDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, ICashRegisterInfo device, IViewManager viewManager)
        {
            deps.Log.Value.Info($"Started {nameof(BeforeDoFfd11CorrectionOnPaymentOrderAction)}; DocumentType = {correctionTask.DocumentType}.");

            var order = deps.PluginOperations.Value.TryGetOrderById(correctionTask.OrderId);
            if (order != null)
            {
                EnsureDraughtBeerExternalDataFilled(order);
                EnsurePackedBeerExternalDataFilled(order);
                EnsureCommonMarkExternalDataFilled(order);
            }

            var config = deps.ConfigService.Value.GetConfig();
            // Because of the short-circuit, ContinueStrongAlcoholProcessing and its alcoholOrder
            // output are evaluated only when strong alcohol is enabled.
            if (config.IsUseStrongAlcohol && ContinueStrongAlcoholProcessing(correctionTask.OrderId, correctionTask.IsRefund, out var alcoholOrder))
            {
                // Called before the correction is processed, with the cocktails setting passed in.
                EnsureStrongAlcoholOrderNotOnVirtualFiscalRegister(alcoholOrder, device, config.IsCocktailsByTechCard);

                ProcessStrongAlcoholInCorrection(correctionTask, device, viewManager, alcoholOrder, config);
            }

            return ProcessBeforeCorrectionOnPaymentOrderWithMarking(correctionTask);
        }

        #endregion
    }
}
