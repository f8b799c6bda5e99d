/*
 * Prepares and post-processes fiscal cheques for alcohol marking. Before a cheque is printed,
 * BeforeDoChequeAction may run strong-alcohol processing. It then runs up to three fill stages
 * (draught beer, packed beer, common mark), each switched on by the plugin config, and each reads
 * the order's external data to attach marking data to matching ChequeSale entries. Each stage
 * starts from cloned sales of the last stage that produced a list, so results build on each other,
 * and a stage that fails or finds nothing does not stop the others. After printing,
 * AfterDoChequeAction passes the cheque and its print result to the strong-alcohol, common-mark
 * and packed-beer handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Attributes;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK;
using Brarovo.Front.Api.AlcoholMarkingPlugin.PluginNotification;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        public bool IsPrimary => true;

        /// <summary>
        /// Strong-alcohol failures other than cancellation are shown to the user and logged but do
        /// not block the cheque. The beer and common-mark result is returned in either case.
        /// </summary>
        public BeforeDoChequeActionResult BeforeDoChequeAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
        {
            try
            {
                if (configService.Value.GetConfig().IsUseStrongAlcohol)
                    ProcessStrongAlcoholProductsIntoClosed(chequeTask, device);   
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so it aborts the action instead of being reported as a
                // data-filling error and followed by beer processing.
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddErrorMessage(UIResources.ErrorWhileFillingFRData, UIResources.NotificationDraftAlcoholPluginName);
                log.Value.ErrorFormat("Error while BeforeDoChequeAction event DoesRefundContainStrongAlcohol: {0}", ex.ExceptionMessages());
            }

            return ProcessDraughtBeerAndCommonMarkData(chequeTask);
        }

        /// <summary>
        /// Returns null when no stage is enabled or every enabled stage failed or returned null.
        /// Otherwise Sales comes from the latest stage that produced a list. Example: draught beer
        /// fills a list, packed beer is off and common mark throws; the result then carries the
        /// draught-beer list.
        /// </summary>
        private BeforeDoChequeActionResult ProcessDraughtBeerAndCommonMarkData(ChequeTask chequeTask)
        {
            var configs = configService.Value.GetConfig();
            List<ChequeSale> draftBeerFilledSales = null;
            if (configs.IsUseDraughtBeer)
            {
                // The stage works on a list of Clone() results, not on chequeTask.Sales itself.
                draftBeerFilledSales = chequeTask.Sales.Select(s => s.Clone()).ToList();
                
                try
                {
                    // UseVersionWithLoadTTK picks the draught-beer variant. Both variants return
                    // null when the order is missing or has no beer items, and later stages treat
                    // that the same as a failed stage.
                    draftBeerFilledSales = configs.UseVersionWithLoadTTK ? FillSalesVersionWithLoadTTK(draftBeerFilledSales, chequeTask.OrderId, chequeTask.IsRefund) : FillSales(draftBeerFilledSales, chequeTask.OrderId, chequeTask.IsRefund);
                }
                catch (Exception ex)
                {
                    PluginContext.Operations.AddErrorMessage(UIResources.ErrorWhileFillingFRData, UIResources.NotificationDraftAlcoholPluginName);
                    log.Value.ErrorFormat("Error while BeforeDoCheckAction event DraughtBeer: {0}", ex.ExceptionMessages());
                    draftBeerFilledSales = null;
                }
            }

            List<ChequeSale> packedBeerFilledSales = null;
            if (configs.IsUsePackedBeer)
            {
                // Starts from the draught-beer output if there is one, otherwise from the cheque's
                // own sales, so packed-beer data is layered on top of draught-beer data.
                packedBeerFilledSales = (draftBeerFilledSales != null
                    ? draftBeerFilledSales.Select(s => s.Clone())
                    : chequeTask.Sales.Select(s => s.Clone())).ToList();

                try
                {
                    // The key selects the packed-beer item set. The same method serves the
                    // common-mark stage with a different key.
                    packedBeerFilledSales = FillSalesWithCommonMark(packedBeerFilledSales, chequeTask.OrderId, "PackedBeerAlcoholMarkingPlugin", chequeTask.IsRefund);
                }
                catch (Exception ex)
                {
                    PluginContext.Operations.AddErrorMessage(UIResources.ErrorWhileFillingFRData, UIResources.NotificationDraftAlcoholPluginName);
                    log.Value.ErrorFormat("Error while BeforeDoChequeAction event PackedBeer: {0}", ex.ExceptionMessages());
                    packedBeerFilledSales = null;
                }
            }

            List<ChequeSale> commonMarkFilledSales = null;
            if (configs.IsUseCommonMark)
            {
                // Takes the nearest earlier list that is not null: packed beer first, then draught
                // beer, then the original sales.
                commonMarkFilledSales = (packedBeerFilledSales ?? draftBeerFilledSales) != null
                    ? (packedBeerFilledSales ?? draftBeerFilledSales).Select(s => s.Clone()).ToList()
                    : chequeTask.Sales.Select(s => s.Clone()).ToList();

                try
                {
                    commonMarkFilledSales = FillSalesWithCommonMark(commonMarkFilledSales, chequeTask.OrderId, "CommonMarkAlcoholMarkingPlugin", chequeTask.IsRefund);                }
                catch (Exception ex)
                {
                    PluginContext.Operations.AddErrorMessage(UIResources.ErrorWhileFillingFRData, UIResources.NotificationDraftAlcoholPluginName);
                    log.Value.ErrorFormat("Error while BeforeDoChequeAction event CommonMark: {0}", ex.ExceptionMessages());
                    commonMarkFilledSales = null;
                }
            }

            return draftBeerFilledSales == null && packedBeerFilledSales == null && commonMarkFilledSales == null 
                ? null 
                : new BeforeDoChequeActionResult
                {
                    Sales = commonMarkFilledSales ?? packedBeerFilledSales ?? draftBeerFilledSales
                };
        }

        /// <summary>
        /// Strong-alcohol cocktails and common-mark submission depend on config flags.
        /// ProcessPackedBeerMark is called for every cheque, whatever IsUsePackedBeer says.
        /// </summary>
        public void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IOperationService os, IViewManager viewManager)
        {
            var configs = configService.Value.GetConfig();
            if (configs.IsUseStrongAlcohol)
                ProcessStrongAlcoholProductsIntoCocktails(chequeTask, device, result);

            if (configs.IsUseDirectOsuDocumentSubmission)
                ProcessCommonMark(chequeTask, device, result);
            
            ProcessPackedBeerMark(chequeTask, device, result);
        }

        [CanBeNull]
        private List<ChequeSale> FillSales(List<ChequeSale> sales, Guid orderId, bool isRefund)
        {
            var orderFromFront = PluginContext.Operations.TryGetOrderById(orderId);
            if (orderFromFront == null)
                return null;

            var orderBeerInfoData = orderFromFront.ReadOrderExternalData<OrderBeerInfoJson>(null, null);
            if (!orderBeerInfoData.Items.Any())
                return null;

            // Both lists start with the same ChequeSale objects. Matching searches
            // changedSalesClone, and the helper receives that list, but changedSales is what is
            // returned, so edits made on the sale objects themselves appear in the result.
            var changedSales = sales.ToList();
            var changedSalesClone = changedSales.ToList();
            var orderBeerInfos = orderBeerInfoData.Items
                .Select(i => new BeerItemsAndIsUsed<OrderItemBeerInfoJson> { Value = i })
                .ToList();

            // The first pass requires both ProductId and Amount to match. An item with Amount 0.5
            // therefore takes a 0.5 sale of its product before the looser pass could hand it a 0.3
            // sale.
            foreach (var orderBeerDataItem in orderBeerInfos)
            {
                var sale = changedSalesClone.FirstOrDefault(s =>
                    string.IsNullOrWhiteSpace(s.CommodityMark) && !(s.Ffd12 is null) &&
                    s.ProductId == orderBeerDataItem.Value.ProductId &&
                    s.Amount == orderBeerDataItem.Value.Amount);

                if (!(sale is null))
                    SetFfdDataAndUpdateSaleAndBeerItemIsUsed(orderBeerDataItem, sale, changedSalesClone, isRefund);
            }

            // The second pass retries only the items the first pass left unused and matches on
            // ProductId alone.
            foreach (var orderBeerDataItem in orderBeerInfos.Where(i => !i.IsUsed))
            {
                //Обычный вариант
                var sale = changedSalesClone.FirstOrDefault(s =>
                    string.IsNullOrWhiteSpace(s.CommodityMark) && !(s.Ffd12 is null) &&
                    s.ProductId == orderBeerDataItem.Value.ProductId);

                if (!(sale is null))
                    SetFfdDataAndUpdateSaleAndBeerItemIsUsed(orderBeerDataItem, sale, changedSalesClone, isRefund);
            }

            return changedSales;
        }

        [CanBeNull]
        private List<ChequeSale> FillSalesVersionWithLoadTTK(List<ChequeSale> sales, Guid orderId, bool isRefund)
        {
            var orderFromFront = PluginContext.Operations.TryGetOrderById(orderId);
            if (orderFromFront == null)
                return null;
            
            var beerExternalData = PluginContext.Operations.TryGetOrderExternalDataByKey(orderFromFront, "AlcoholMarkingPlugin");
            log.Value.Info($"BeerExternalData {nameof(FillSalesVersionWithLoadTTK)}: orderId = [{orderId}]; orderBeerExternalData = [{beerExternalData}]; isRefund = [{isRefund}]");
            var orderBeerInfoData = orderFromFront.ReadOrderExternalData<OrderBeerInfoJsonVersionWithLoadTTK>(beerExternalData, null);
            if (!orderBeerInfoData.Items.Any())
                return null;

            var changedSales = sales.ToList();
            var changedSalesClone = changedSales.ToList();
            var orderBeerInfos = orderBeerInfoData.Items
                .Select(i => new BeerItemsAndIsUsed<OrderItemBeerInfoJsonVersionWithLoadTTK> { Value = i })
                .ToList();

            foreach (var orderBeerDataItem in orderBeerInfos)
            {
                // A sale must also have Sum equal to the item's ResultSum. Items whose Volume is 0
                // never match any sale.
                var sale = changedSalesClone.FirstOrDefault(s =>
                    string.IsNullOrWhiteSpace(s.CommodityMark) && !(s.Ffd12 is null) &&
                    s.ProductId == orderBeerDataItem.Value.ProductId &&
                    s.Amount == orderBeerDataItem.Value.Amount &&
                    s.Sum == orderBeerDataItem.Value.ResultSum &&
                    orderBeerDataItem.Value.Volume != 0);

                // Unmatched items are only logged, and the sales keep their current data.
                if (sale is null)
                    log.Value.Warn($"ExternalDataItem not found in ChequeSales: by {nameof(ChequeSale.ProductId)}, {nameof(ChequeSale.Sum)}, {nameof(ChequeSale.Amount)}");
                else
                    SetFfdDataAndUpdateSaleAndBeerItemIsUsed(orderBeerDataItem, sale, changedSalesClone, isRefund);
            }

            // RecalculateLiterPrice runs first with true and then with false. The second call
            // receives the rounding sale from the first call, and whatever it returns is the final
            // rounding sale.
            var roundingSale = RecalculateLiterPrice(changedSalesClone, orderBeerInfos, true, isRefund, null);
            roundingSale = RecalculateLiterPrice(changedSalesClone, orderBeerInfos, false, isRefund, roundingSale);
            // The rounding sale is added only to changedSales, and only when it exists and its Sum
            // is not zero.
            if (roundingSale != null && roundingSale.Sum != 0)
            {
                changedSales.Add(roundingSale);
                log.Value.Info($"Created rounding {nameof(ChequeSale)}: {nameof(ChequeSale.Amount)} - {roundingSale.Amount}, {nameof(ChequeSale.Sum)} - {roundingSale.Sum}");
            }

            return changedSales;
        }
        
        [CanBeNull]
        private List<ChequeSale> FillSalesWithCommonMark(List<ChequeSale> sales, Guid orderId, string externalDataKey, bool isRefund)
        {
            var orderFromFront = PluginContext.Operations.TryGetOrderById(orderId);
            if (orderFromFront == null)
                return null;
            
            var orderBeerExternalData = PluginContext.Operations.TryGetOrderExternalDataByKey(orderFromFront, externalDataKey);
            log.Value.Info($"externalDataKey = {externalDataKey}; ExternalData {nameof(FillSalesWithCommonMark)}: orderId = [{orderId}]; orderPackedBeerExternalData = [{orderBeerExternalData}]; isRefund = [{isRefund}]");
            var orderCommonMarkInfoData = orderFromFront.ReadOrderExternalData<OrderCommonMarkInfoJson>(orderBeerExternalData, externalDataKey);
            if (!orderCommonMarkInfoData.Items.Any())
                return null;

            var changedSales = sales.ToList();
            var changedSalesClone = changedSales.ToList();
            
            foreach (var orderDataItem in orderCommonMarkInfoData.Items)
            {
                // Unlike the beer fillers, each item is applied to every unmarked sale of its
                // product that has Ffd12 data, not to a single sale, and Amount and Sum are not
                // compared.
                var foundOrderItemSales = changedSalesClone.Where(s => string.IsNullOrWhiteSpace(s.CommodityMark) && !(s.Ffd12 is null) && s.ProductId == orderDataItem.ProductId).ToList();
                if (!foundOrderItemSales.Any())
                {
                    log.Value.Warn($"ExternalDataItem not found in {nameof(ChequeSale)}s: by {nameof(ChequeSale.ProductId)}");
                    continue;
                }
                
                foreach (var sale in foundOrderItemSales)
                {
                    SetFfdDataPackedBeer(orderDataItem, sale, isRefund);
                }
            }

            return changedSales;
        }
    }
}
