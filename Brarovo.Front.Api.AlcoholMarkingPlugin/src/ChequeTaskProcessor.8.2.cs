/*
 * Handles fiscal-register hooks for alcohol marking around FFD 1.1 correction receipts on order
 * payment, and tracks locally stored cocktail volumes. Before a correction is printed, strong
 * alcohol is moved to closed state when enabled; refund marking codes get refund status tags, and
 * other receipts go to draught-beer and common-mark processing. After printing, the device result
 * supplies cheque and session numbers for common-mark sale rows. These rows are created for
 * ordinary receipts and removed for refunds, and strong-alcohol cocktail and packed-beer
 * processing follow. The services are resolved lazily from the shared container and reused across
 * calls.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PackedBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PackedBeer.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PackedBeerClosed;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PackedBeerClosed.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Utm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontContext;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.String;
using Brarovo.Front.Api.AlcoholMarkingPlugin.MarkType;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Models.DTO;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs.Rule;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Utm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.UTMdataStore;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.PackedBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalData;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.TimerobotService.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    /// <summary>
    /// Обработчик фискальных комманд для плагина маркировки алкогольной продукции.
    /// </summary>
    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        /// <summary>
        /// Each service is resolved from ContainerService only on the first read of Value, and that
        /// instance is reused for every later call on this processor.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log =
            new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

        private readonly Lazy<IFiscalRegisterHelper> fiscalRegisterHelper =
            new Lazy<IFiscalRegisterHelper>(() => ContainerService.Instance.Resolve<IFiscalRegisterHelper>());

        private readonly Lazy<IConfigService> configService =
            new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());

        private readonly Lazy<IOpenForBottlingDbOperations> openForBottlingDbOperations =
            new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());

        /// <summary>
        /// Reads cheque and session numbers from a device result for ProcessCommonMark.
        /// </summary>
        private readonly Lazy<IStrongAlcoholOperations> strongAlcoholOperations =
            new Lazy<IStrongAlcoholOperations>(() => ContainerService.Instance.Resolve<IStrongAlcoholOperations>());

        /// <summary>
        /// Creates and removes the per-order common-mark sale rows written by ProcessCommonMark.
        /// </summary>
        private readonly Lazy<ICommonMarkDbOperations> commonMarkOperations =
            new Lazy<ICommonMarkDbOperations>(() => ContainerService.Instance.Resolve<ICommonMarkDbOperations>());

        private readonly Lazy<IOrderSaleDataDbOperations> orderSaleDataOperations =
            new Lazy<IOrderSaleDataDbOperations>(() => ContainerService.Instance.Resolve<IOrderSaleDataDbOperations>());

        private readonly Lazy<IPackedBeerMarkSaleDbOperations> packedBeerMarkSaleDbOperations =
            new Lazy<IPackedBeerMarkSaleDbOperations>(() => ContainerService.Instance.Resolve<IPackedBeerMarkSaleDbOperations>());

        /// <summary>
        /// Holds per-product cocktail volumes that GetUnReturnedCocktailProducts subtracts from
        /// unsent products, then deletes or shrinks.
        /// </summary>
        private readonly Lazy<ILocalReturnVolumeDbOperations> localReturnVolumeOperations =
            new Lazy<ILocalReturnVolumeDbOperations>(() => ContainerService.Instance.Resolve<ILocalReturnVolumeDbOperations>());

        /// <summary>
        /// Returns the unsent products still left after stored cocktail volumes are subtracted per
        /// product id, walking products in list order. Example: stored volume 50 and two products
        /// of 30 and 40. The first is fully absorbed with 20 left over; the second becomes 20 and
        /// is returned. The stored record is then deleted.
        /// </summary>
        private List<Data.Dto.StrongAlcoholProduct> GetUnReturnedCocktailProducts(
            List<Data.Dto.StrongAlcoholProduct> unsentProducts,
            Guid orderId,
            Guid deviceId,
            DateTime chequeDateTime,
            bool isRefund)
        {
            // All stored records are read once, before the loop, and the dictionary below tracks
            // what is consumed.
            var localReturnVolume = localReturnVolumeOperations.Value.GetLocalReturnVolumes();

            var ccp = new List<Data.Dto.StrongAlcoholProduct>();

            // Maps product id to the stored volume not yet consumed by earlier products with that
            // id; 0 means it is used up.
            var dictByIdIsUsed = new Dictionary<Guid, int>();

            foreach (var unsentProduct in unsentProducts)
            {
                // Only the first stored record for a product id is used.
                var localRvol = localReturnVolume.FirstOrDefault(x => x.ProductId == unsentProduct.ProductId);

                //если нет в локальных объемах, то почти сразу имеем нужное
                if (localRvol is null)
                {
                    ccp.Add(unsentProduct);
                    continue;
                }

                // Later products with an already seen id draw from the leftover, not from
                // CocktailsVolume again.
                if (dictByIdIsUsed.ContainsKey(localRvol.ProductId))
                {
                    // A null Volume counts as 0, so such a product is absorbed and leaves the
                    // leftover unchanged.
                    int difOfVolume = unsentProduct.Volume.GetValueOrDefault() - dictByIdIsUsed[localRvol.ProductId];

                    if (difOfVolume > 0)
                    {
                        unsentProduct.Volume = difOfVolume;
                        ccp.Add(unsentProduct);
                        // The product exceeded the leftover, so nothing is left for later products
                        // with this id; those are returned with their full volume.
                        dictByIdIsUsed[localRvol.ProductId] = 0;
                    }
                    else
                    {
                        // A difference of 0 or less means the product fits in the leftover: it is
                        // not returned, and the leftover shrinks by its volume, e.g. 20 - 15 gives
                        // 5.
                        dictByIdIsUsed[localRvol.ProductId] = Math.Abs(difOfVolume);
                    }
                    continue;
                }

                // First product for this id: its volume is compared with the full stored cocktail
                // volume.
                var difOfVolume1 = unsentProduct.Volume.GetValueOrDefault() - localRvol.CocktailsVolume;

                if (difOfVolume1 > 0)
                {
                    // Volume is changed on the caller's object, so the input list also shows the
                    // reduced value.
                    unsentProduct.Volume = difOfVolume1;
                    ccp.Add(unsentProduct);
                    dictByIdIsUsed.Add(localRvol.ProductId, 0);
                }
                else
                {
                    dictByIdIsUsed.Add(localRvol.ProductId, Math.Abs(difOfVolume1));
                }
            }

            // Non-empty only when at least one product matched a stored record, so stored volumes
            // are left untouched otherwise.
            if (dictByIdIsUsed.Any())
            {
                if (dictByIdIsUsed.Any(x => x.Value == 0))
                {
                    // Fully consumed records are deleted; the logged cocktailsVolume is therefore
                    // always 0.
                    var toDelete = dictByIdIsUsed.Where(x => x.Value == 0).ToList();

                    localReturnVolumeOperations.Value.DeleteLocalReturnVolumes(toDelete.Select(x => x.Key).ToArray());

                    log.Value.Info("Deleted local return volumes: " + string.Join(Environment.NewLine,
                        toDelete.Select(x => $"productId: {x.Key}, cocktailsVolume: {x.Value}")));
                }

                if (dictByIdIsUsed.Any(x => x.Value > 0))
                {
                    // Records with volume left are rewritten to the leftover, not to their
                    // original value.
                    var toUpdate = dictByIdIsUsed.Where(x => x.Value > 0).ToList();

                    localReturnVolumeOperations.Value.UpdateLocalReturnVolumes(toUpdate.Select(x => (x.Key, x.Value)).ToArray());

                    log.Value.Info("Updated local return volumes: " + string.Join(Environment.NewLine,
                        toUpdate.Select(x => $"productId: {x.Key}, cocktailsVolume: {x.Value}")));
                }

                if (!isRefund)
                {
                    // после всех манипуляций нужно проставить сейлам меркскоды, которые отправили на препроцессинге
                    var usedCcpProducts = unsentProducts.Except(ccp).ToList();

                    SetOrderSaleDataPayment(usedCcpProducts, orderId, chequeDateTime, true, deviceId, true);
                }
            }

            // Products fully absorbed are missing here; partially absorbed ones carry their
            // reduced Volume.
            return ccp;
        }

        /// <summary>
        /// Keeps common-mark sale rows in step with a printed receipt: a refund removes all rows
        /// for the order. Otherwise one row is created per sale that has a matching order item, a
        /// whole-number amount, FFD 1.2 data and a product group found from its code.
        /// </summary>
        private void ProcessCommonMark(ChequeTask chequeTask, ICashRegisterInfo device, PostResult result)
        {
            // Any exception ends processing with a UI error message and a log entry, so the
            // caller's flow continues.
            try
            {
                log.Value.Info($"Started {nameof(ProcessCommonMark)}. chequeTask.IsRefund = [{chequeTask.IsRefund}]");

                Config config = configService.Value.GetConfig();

                if (!config.IsUseDirectOsuDocumentSubmission)
                {
                    return;
                }

                // Without the order, neither rows to remove nor external data can be found, so
                // nothing is done.
                IOrder order = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);

                if (order == null)
                {
                    return;
                }

                // The early return needs both a failed read and an ErrorResult; a failed read with
                // another result type goes on with the out values.
                if (!strongAlcoholOperations.Value.TryGetCashRegisterData(
                    device,
                    result,
                    out int chequeNumber,
                    out int sessionNumber,
                    out string _,
                    out int? _) && result is ErrorResult errorResult)
                {
                    log.Value.Info("ProcessCommonMark: received error in cash register result. " + errorResult.Message);
                    return;
                }

                // Сторно
                if (chequeTask.IsRefund)
                {
                    // Every stored row for the order is removed, whichever sales the refund task
                    // lists.
                    IEnumerable<ICommonMarkSaleEntityItem> commonSales = commonMarkOperations.Value.GetCommonMarkSales().Where(c => c.OrderId == order.Id);

                    foreach (var sale in commonSales)
                    {
                        // Each removal is isolated so one failed row does not stop the rest from
                        // being removed.
                        try
                        {
                            commonMarkOperations.Value.RemoveCommonMarkSale(sale.Gtin, sale.ProductId, sale.Amount, chequeTask.OrderId, sessionNumber.ToString());
                        }
                        catch (DbRemoveCommonMarkSaleException ex)
                        {
                            log.Value.Warn("Cant remove commonSale: " + ex.Message);
                        }
                    }
                    
                    return;
                }

                // Не сторно
                var orderCommonMarkExternalData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "CommonMarkAlcoholMarkingPlugin");

                log.Value.Info($"ExternalData {nameof(ProcessCommonMark)}: orderId = [{chequeTask.OrderId}]; orderCommonMarkExternalData = [{orderCommonMarkExternalData}]");

                var orderCommonMarkInfo = order.ReadOrderExternalData<OrderCommonMarkInfoJson>(orderCommonMarkExternalData, "CommonMarkAlcoholMarkingPlugin");

                // An order with no common-mark items has no rows to create.
                if (!orderCommonMarkInfo.Items.Any())
                {
                    return;
                }

                // Zero numbers are only logged; the rows are still written with "0" in them.
                if (chequeNumber == 0 || sessionNumber == 0)
                {
                    log.Value.Warn($"ChequeNumber is {chequeNumber}. SessionNumber is {sessionNumber}.");
                }

                foreach (var sale in chequeTask.Sales)
                {
                    // Only the first order item for the product is used, so several items sharing
                    // a product id all map to it.
                    var orderCommonMarkIndo = orderCommonMarkInfo.Items.FirstOrDefault(i => i.ProductId == sale.ProductId);

                    if (orderCommonMarkIndo is null)
                    {
                        continue;
                    }

                    // A null amount becomes 0, which passes the whole-number check below.
                    var dec = sale.Amount.GetValueOrDefault();

                    // Fractional amounts such as 1.5 differ from their truncation (1) and are
                    // skipped; 2.0 passes.
                    if (dec != Math.Truncate(dec))
                    {
                        log.Value.Warn($"Amount of sale with product id [{sale.ProductId}] = {dec} is not integer.");
                        continue;
                    }

                    if (sale.Ffd12 is null)
                    {
                        log.Value.Warn($"Ffd12 is null for ChequeSale with product id [{sale.ProductId}]");
                        continue;
                    }

                    // A missing product, code object or code yields null and so leaves group null.
                    var hs = PluginContext.Operations.TryGetProductById(sale.ProductId)?.OuterEconomicActivityNomenclatureCode?.OuterEanCode;

                    string group = null;
                    if (!string.IsNullOrWhiteSpace(hs))
                    {
                        group = config.HsCodeGroups.GetProductGroupByHsCode(hs);
                    }

                    // The warning also fires when a code exists but HsCodeGroups maps it to no
                    // group.
                    if (string.IsNullOrWhiteSpace(group))
                    {
                        log.Value.Warn($"OuterEconomicActivityNomenclatureCode of sale with product id [{sale.ProductId}] is empty.");
                        continue;
                    }

                    // An unset operation time (DateTime.MinValue) is replaced by local current
                    // time; the numbers are stored as strings.
                    commonMarkOperations.Value.CreateCommonMarkSale(
                        orderCommonMarkIndo.Gtin,
                        orderCommonMarkIndo.ProductId,
                        sale.Amount.GetValueOrDefault(),
                        chequeTask.OperationTime == DateTime.MinValue ? DateTime.Now : chequeTask.OperationTime,
                        chequeTask.OrderId,
                        chequeNumber.ToString(),
                        sessionNumber.ToString(),
                        group);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddErrorMessage(UIResources.ErrorWhileProcessCommonMark, UIResources.NotificationCommonMarkPluginName);
                log.Value.Error("Error while ProcessCommonMark.", ex);
            }
        }

        /// <summary>
        /// Strong-alcohol handling runs first when enabled; marking processing of the sales then
        /// always runs and supplies the result.
        /// </summary>
        public BeforeDoChequeActionResult BeforeDoFfd11CorrectionOnPaymentOrderAction(
            Ffd11CorrectionTask correctionTask,
            ICashRegisterInfo device,
            IViewManager viewManager)
        {
            log.Value.Info($"Started {nameof(BeforeDoFfd11CorrectionOnPaymentOrderAction)}; DocumentType = {correctionTask.DocumentType}.");

            if (configService.Value.GetConfig().IsUseStrongAlcohol)
            {
                ProcessStrongAlcoholProductsIntoClosed(correctionTask, device);
            }

            return ProcessBeforeCorrectionOnPaymentOrderWithMarking(correctionTask);
        }

        private BeforeDoChequeActionResult ProcessBeforeCorrectionOnPaymentOrderWithMarking(Ffd11CorrectionTask correctionTask)
        {
            // Non-refund corrections are delegated entirely to the draught-beer and common-mark
            // path.
            if (!correctionTask.IsRefund)
            {
                return ProcessDraughtBeerAndCommonMarkData(correctionTask);
            }

            // Refund: each sale with a marking code has its status tags rewritten to refund
            // values, changing the sale objects in place; sales without FFD 1.2 data or a code are
            // left as they are.
            correctionTask.Sales.ForEach(sale =>
            {
                if (sale.Ffd12?.MarkingCode != null)
                {
                    sale.Ffd12.MarkingCode = fiscalRegisterHelper.Value.ReplaceStatusTagsToRefund(sale.Ffd12.MarkingCode);
                }
            });

            // The same Sales list, now modified, is returned as the adjusted sales.
            return new BeforeDoChequeActionResult { Sales = correctionTask.Sales };
        }

        /// <summary>
        /// Runs strong-alcohol cocktails and common mark according to their config flags, then
        /// packed-beer marks unconditionally, in that order, all with the same device result.
        /// </summary>
        public void AfterDoFfd11CorrectionOnPaymentOrderAction(
            Ffd11CorrectionTask correctionTask,
            PostResult result,
            ICashRegisterInfo device,
            IOperationService operationService,
            IViewManager viewManager)
        {
            log.Value.Info($"Started {nameof(AfterDoFfd11CorrectionOnPaymentOrderAction)}; DocumentType = {correctionTask.DocumentType}.");

            Config config = configService.Value.GetConfig();

            if (config.IsUseStrongAlcohol)
            {
                ProcessStrongAlcoholProductsIntoCocktails(correctionTask, device, result);
            }

            if (config.IsUseDirectOsuDocumentSubmission)
            {
                ProcessCommonMark(correctionTask, device, result);
            }

            ProcessPackedBeerMark(correctionTask, device, result);
        }

        /// <summary>
        /// These pay-in, pay-out, report and session hooks have empty bodies, so those operations
        /// pass through with no marking work.
        /// </summary>
        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager)
        { }

        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager)
        { }

        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager)
        { }

        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        { }

        public void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        { }

        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        { }

        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        { }

        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager)
        { }

        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        { }

        public void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        { }

        /// <summary>
        /// Pairs a value with a mutable IsUsed flag; Value can be set only during initialization.
        /// </summary>
        private sealed class BeerItemsAndIsUsed<T>
        {
            public T Value { get; init; }

            public bool IsUsed { get; set; }
        }
    }
}
