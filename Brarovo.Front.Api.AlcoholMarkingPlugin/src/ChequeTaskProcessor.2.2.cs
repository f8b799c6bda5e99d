// ReSharper disable InconsistentlySynchronizedField

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    using System;

    using Devices.Results;

    using Core;
    using Core.Exceptions;
    using Core.Extensions;
    using Utm;
    using Utm.Receipt;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Reactive.Concurrency;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.ComputerIdentificationDataProvider.Data;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.ComputerIdentificationDataProvider.Data.Interfaces;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers;
    using Brarovo.Front.Api.Data.Common;
    using Brarovo.Front.Api.Data.Device;
    using Brarovo.Front.Api.Data.Device.Results;
    using Brarovo.Front.Api.Data.Device.Tasks;
    using Brarovo.Front.Api.Devices;
    using Brarovo.Front.Api.Exceptions;
    using Brarovo.Front.Api.UI;
    using Extensions.Collections;
    using Chestny.ZnakOperator.StrongAlcohol.DtoIn;
    using Chestny.ZnakOperator.StrongAlcohol.DtoOut;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeer;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
    using Chestny.ZnakOperator.CommonMark.DtoIn;
    using Brarovo.Front.Api.Data.Orders;

    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        #region BeerMarking

        /// <summary>
        /// Pairs each not-yet-used draught beer item with a matching cheque sale and rewrites that
        /// sale into per-liter form. The rounding difference from that rewrite is gathered into one
        /// extra sale line. That line is built from the first sale that has both Sum and Amount,
        /// unless one is passed in through discountSale. The result stays null only when no
        /// discountSale is passed and no such sale is found. Passing back an earlier result lets
        /// differences from several calls build up on the same line.
        /// </summary>
        private ChequeSale RecalculateLiterPrice(IList<ChequeSale> notUsedSales, IReadOnlyCollection<BeerItemsAndIsUsed<OrderItemBeerInfoJsonVersionWithLoadTTK>> beerItemsAndIsUsed, bool isCompareAmount, bool isRefund, ChequeSale discountSale = null)
        {
            int defaultTaxId = 1;

            // Only unmatched items are tried, and each matched sale is removed from notUsedSales,
            // so one sale is never paired with two beer items and one item is never priced twice.
            foreach (var orderBeerDataItem in beerItemsAndIsUsed.Where(i => { return !i.IsUsed; }))
            {
                // A sale qualifies only if it has no commodity mark yet, has Ffd12 data and has
                // the same ProductId. When isCompareAmount is false, any amount matches and the
                // first sale for the product is taken.
                var sale = notUsedSales.FirstOrDefault(s => { return string.IsNullOrWhiteSpace(s.CommodityMark) && s.Ffd12 != null && s.ProductId == orderBeerDataItem.Value.ProductId && (!isCompareAmount || s.Amount == orderBeerDataItem.Value.Amount); });
                if (sale is null)
                {
                    // The item is skipped but stays unused, so a later call, for example one
                    // without the amount check, can still match it.
                    log.Value.Warn("ExternalDataItem not found in ChequeSales: by ProductId" + (isCompareAmount ? ", Amount" : ""));
                    continue;
                }

                // Pricing needs both values, because the helper divides the sum across the amount.
                // A match missing either is logged and left alone, and the sale stays in
                // notUsedSales.
                if (!(sale.Sum != null && sale.Amount != null))
                {
                    log.Value.Warn(string.Format("ExternalDataItem found in ChequeSales by ProductId{0}, but sale.Sum = [{1}], sale.Amount = [{2}]", isCompareAmount ? ", Amount" : "", sale.Sum, sale.Amount));
                    continue;
                }

                // The correction line is created once, from the first usable sale, and copies that
                // sale's section, VAT, tax, contractor and taxable flags. Its quantity, price and
                // sum start at zero and grow only through diffSum.
                if (discountSale is null)
                {
                    discountSale = new ChequeSale("Погрешность пересчета разливного пива", null, 0, defaultTaxId, null, sale.Section, sale.Vat, 0, 0, 0, sale.TaxId, sale.TransferType)
                    {
                        Ffd12 = new Ffd12ChequeSaleData(),
                        Contractor = sale.Contractor,
                        ItemCategory = "1",
                        IsTaxable = sale.IsTaxable,
                        IsCalculated = sale.IsCalculated
                    }; // 1 - товар
                }

                // The helper returns the poured volume, the liter price, the recalculated sum and
                // the difference from the original sum. These are stored on the beer item first,
                // because the following call copies them from the item into the sale.
                var (beerPortionVolume, litersPriceOld, newSumOld, diffSum) = BeerPricingHelper.CalculateVolumeSumAndLiterPrice((decimal)sale.Amount!, orderBeerDataItem.Value.PortionVolume, (decimal)sale.Sum);
                orderBeerDataItem.Value.LiterPrice = litersPriceOld;
                orderBeerDataItem.Value.ResultSum = newSumOld;
                orderBeerDataItem.Value.Volume = beerPortionVolume;
                // Example: if one item gives diffSum 0.03 and the next gives -0.01, the correction
                // line ends with Sum and Price both 0.02. When every difference is zero, the line
                // is still returned, at zero.
                if (diffSum != 0)
                {
                    discountSale.Sum += diffSum;
                    discountSale.Price += diffSum;
                }

                // Must run after the item values are set. It also marks the item used and removes
                // the sale from the pool, which is what keeps the next loop pass from reusing
                // either.
                SetFfdDataAndUpdateSaleAndBeerItemIsUsed(orderBeerDataItem, sale, notUsedSales, isRefund);
            }

            return discountSale;
        }

        /// <summary>
        /// Copies the item's liter price, result sum and volume onto the sale, then rebuilds the
        /// Ffd12 marking code from the existing code, the item's commodity mark, the volume and the
        /// refund flag. Throws if Ffd12 is missing; RecalculateLiterPrice never passes such a sale,
        /// because its filter requires Ffd12.
        /// </summary>
        private void SetFfdDataAndUpdateSaleAndBeerItemIsUsed(BeerItemsAndIsUsed<OrderItemBeerInfoJsonVersionWithLoadTTK> orderBeerDataItem, ChequeSale sale, IList<ChequeSale> notUsedSales, bool isRefund)
        {
            if (sale.Ffd12 == null)
                throw new InvalidOperationException("Ffd12 is null.");

            sale.Price = orderBeerDataItem.Value.LiterPrice;
            sale.Sum = orderBeerDataItem.Value.ResultSum;
            sale.Amount = orderBeerDataItem.Value.Volume;
            sale.Ffd12.MarkingCode = fiscalRegisterHelper.Value.GetFormattedCommodityMarkAndAttributesDraughtBeer(sale.Ffd12.MarkingCode, orderBeerDataItem.Value.CommodityMark,
                orderBeerDataItem.Value.Volume, isRefund);
            orderBeerDataItem.IsUsed = true;
            notUsedSales.Remove(sale);
        }

        /// <summary>
        /// Unlike the overload above, this one leaves price, sum and amount unchanged. The marking
        /// code uses the sale's own amount, or 0 when Amount is null, and the item is still marked
        /// used and the sale removed.
        /// </summary>
        private void SetFfdDataAndUpdateSaleAndBeerItemIsUsed(BeerItemsAndIsUsed<OrderItemBeerInfoJson> orderBeerDataItem, ChequeSale sale, List<ChequeSale> notUsedSales, bool isRefund)
        {
            if (sale.Ffd12 == null)
                throw new InvalidOperationException("Ffd12 is null.");

            sale.Ffd12.MarkingCode = fiscalRegisterHelper.Value.GetFormattedCommodityMarkAndAttributesDraughtBeer(sale.Ffd12.MarkingCode, orderBeerDataItem.Value.CommodityMark,
                sale.Amount.GetValueOrDefault(), isRefund);
            orderBeerDataItem.IsUsed = true;
            notUsedSales.Remove(sale);
        }
        #endregion

        #region CommonMarkBeer
        /// <summary>
        /// Rebuilds the marking code from the item's GTIN and the sale amount (0 if null). It does
        /// not track used items or touch any list, so the caller must avoid matching one sale
        /// twice.
        /// </summary>
        private void SetFfdDataPackedBeer(OrderItemCommonMarkInfoJson orderBeerDataItem, ChequeSale sale,
            bool isRefund)
        {
            if (sale.Ffd12 == null)
                throw new InvalidOperationException("Ffd12 is null.");

            sale.Ffd12.MarkingCode = fiscalRegisterHelper.Value.GetFormattedGtinAndAttributesForCommonMark(sale.Ffd12.MarkingCode, orderBeerDataItem.Gtin,
                sale.Amount.GetValueOrDefault(), isRefund);
        }

        /// <summary>
        /// Keeps the local record of packed beer marks in step with a fiscalised cheque. A sale
        /// adds one record per matching sale, and a refund deletes every record for the order.
        /// Every exception is logged and shown as a UI error but not rethrown, so the cheque flow
        /// goes on even when this bookkeeping fails.
        /// </summary>
        private void ProcessPackedBeerMark(ChequeTask chequeTask, ICashRegisterInfo device, PostResult result)
        {
            try
            {
                // With the packed beer write-off setting off, nothing is recorded or removed.
                if (configService.Value.GetConfig().IsSendPackedBeerEgaisWriteOffActs == false)
                    return;
                log.Value.Info(string.Format("Started {0}. chequeTask.IsRefund = [{1}]", nameof(ProcessPackedBeerMark), chequeTask.IsRefund));

                var frontOrder = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
                if (frontOrder is null)
                    return;

                // Only the session number is used from the device data. If reading fails and the
                // result is an error, processing stops. If reading fails with any other result, it
                // goes on with whatever session number came back, which is why a zero session is
                // only warned about below.
                if (!strongAlcoholOperations.Value.TryGetDataFromDevice(device, result, out _, out int numberSessions, out _, out _))
                {
                    if (result is ErrorResult errorResult)
                    {
                        log.Value.Info("ProcessPackedBeerMark: received error in cash register result. " + errorResult.Message);
                        return;
                    }
                }

                // Refund removal is keyed by order id alone, not by the refunded items. A removal
                // failure is only warned about, and the refund path never reads the external data.
                if (chequeTask.IsRefund)
                {
                    try
                    {
                        packedBeerMarkSaleDbOperations.Value.RemovePackedBeerMarksByOrderId(chequeTask.OrderId);
                    }
                    catch(DbRemoveCommonMarkSaleException e)
                    {
                        log.Value.Warn("Cant remove PackedBeerMarks: " + e.Message);
                    }
                    return;
                }
                var orderPackedBeerExternalData = PluginContext.Operations.TryGetOrderExternalDataByKey(frontOrder, "PackedBeerAlcoholMarkingPlugin");
                log.Value.Info(string.Format("ExternalData {0}: orderId = [{1}]; orderPackedBeerExternalData = [{2}]", nameof(ProcessPackedBeerMark), chequeTask.OrderId, orderPackedBeerExternalData));
                var orderPackedBeerInfo = frontOrder.ReadOrderExternalData<OrderCommonMarkInfoJson>(orderPackedBeerExternalData, "PackedBeerAlcoholMarkingPlugin");

                // An order without packed beer items in its external data records nothing.
                if (!orderPackedBeerInfo.Items.Any()) return;

                if (numberSessions == 0)
                    log.Value.Warn(string.Format("SessionNumber is {0}.", numberSessions));
                foreach (var sale in chequeTask.Sales)
                {
                    // Items are matched by ProductId only. If several sales share a product, each
                    // of them creates its own record against the first matching item.
                    var orderPackedBeerItem = orderPackedBeerInfo.Items.FirstOrDefault(i => i.ProductId == sale.ProductId);
                    if (orderPackedBeerItem is not null)
                    {
                        decimal amountChecker = sale.Amount.GetValueOrDefault();
                        // Records hold whole counts, so a fractional amount such as 2.5 is skipped
                        // with a warning, while 3.0 passes and is stored as 3.
                        if (amountChecker != Math.Truncate(amountChecker))
                        {
                            log.Value.Warn($"Amount of sale with product id [{sale.ProductId}] = {amountChecker} is not integer.");

                            continue;
                        }

                        // A null Amount is stored as 0. A default OperationTime is replaced by the
                        // current time.
                        packedBeerMarkSaleDbOperations.Value.CreatePackedBeerMarkSales(
                            orderPackedBeerItem.ProductId,
                            chequeTask.OperationTime == default ? DateTime.Now : chequeTask.OperationTime,
                            chequeTask.OrderId,
                            numberSessions.ToString(),
                            (int?)sale.Amount ?? 0);
                    }
                }
            }
            catch (Exception en)
            {
                PluginContext.Operations.AddErrorMessage(
                    UIResources.ErrorWhileProcessCommonMark,
                    UIResources.NotificationCommonMarkPluginName);
                log.Value.Error($"Error while {nameof(ProcessPackedBeerMark)}.", en);
            }
        }
        #endregion

        #region StrongAlcohol
        /// <summary>
        /// Reports strong alcohol sales or refunds to UTM and stores the resulting closed volumes.
        /// Every failure reaches the caller as OperationCanceledException: its own cancellations
        /// are rethrown as they are, an InvalidOperationException is wrapped with the same message,
        /// and anything else is logged, shown in the UI and replaced by a generic message.
        /// </summary>
        private void ProcessStrongAlcoholProductsIntoClosed(ChequeTask chequeTask, ICashRegisterInfo device)
        {
            var isSentToUtm = false;
            // Starts as an empty list, not null, so the check in finally is valid even after an
            // early return or a failed UTM call.
            var strongAlcoholProducts = new List<StrongAlcoholProduct>();
            IOrder frontOrder = null;
            ChequeTaskData chequeTaskData = null;
            List<(IOrderSaleDataEntityItem, bool)> refundOrderSaleDataItems = null;

            bool isRefund = chequeTask.IsRefund;

            try
            {
                log.Value.Info(string.Format("Started {0}. IsRefund = {1}", nameof(ProcessStrongAlcoholProductsIntoClosed), isRefund));

                frontOrder = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
                if (frontOrder == null)
                {
                    log.Value.Warn(string.Format("Order by id: {0} not found!", chequeTask.OrderId));
                    return;
                }

                // A refund is processed only while the order is in Bill status.
                if (isRefund && frontOrder.Status != OrderStatus.Bill)
                {
                    log.Value.Warn(string.Format("Order status: {0}, returning!", frontOrder.Status));
                    return;
                }

                var orderStrongAlcoholProducts = GetStrongAlcoholProducts(chequeTask, frontOrder);
                var listOrderSaleData = orderSaleDataOperations.Value.GetOrderSaleData(chequeTask.OrderId);

                // A sale needs strong alcohol products on the order. A refund needs stored sale
                // data with a positive closed volume.
                if ((!isRefund && (orderStrongAlcoholProducts is null || !orderStrongAlcoholProducts.Any())) ||
                    (isRefund && !listOrderSaleData.Any(x => x.ClosedVolume > 0)))
                {
                    log.Value.Info("BeforeDoCheck -> No strong alcohol data found to send into UTM.");
                    return;
                }

                if (device.IsVirtual)
                {
                    throw new OperationCanceledException(string.Format(UIResources.VirtualFiscalError, device.Name));
                }

                // The return value is ignored; the values it yields are checked one by one below
                // instead.
                strongAlcoholOperations.Value.TryGetCashRegisterData(device, null, out var currentSalesCount, out var currentSessionNumber, out var deviceNumber, out var shiftSessionStatus);
                if (shiftSessionStatus == (int)ShiftSessionStatus.ShiftOutOfDate)
                {
                    throw new OperationCanceledException(string.Format(UIResources.SessionExpired, device.Name));
                }

                log.Value.Info(string.Format("Retrieved cheque number: {0}, device number: {1}, shift: {2}",
                    currentSalesCount, deviceNumber, currentSessionNumber));

                if (currentSalesCount == 0)
                    throw new OperationCanceledException(string.Format(UIResources.CouldNotGetFiscalChequeNumber, device.Name));

                if (currentSessionNumber == 0)
                    throw new OperationCanceledException(string.Format(UIResources.CouldNotGetFiscalSessionNumber, device.Name));

                if (string.IsNullOrEmpty(deviceNumber))
                    throw new OperationCanceledException(string.Format(UIResources.CouldNotGetFiscalSerialNumber, device.Name));

                var chequeDateTime = chequeTask.OperationTime == default ? DateTime.Now : chequeTask.OperationTime;
                // The device count is taken as the last printed cheque, so this cheque is reported
                // as the next number. For example, a count of 41 is sent as 42.
                ++currentSalesCount;

                // Lines with the same product, menu item, excise stamp and Ean are merged. For
                // example, two lines of 0.5 volume with sums 100 and 150 become one product of
                // volume 1.0 and sum 250. The result is null when the order has no product list,
                // which is possible on the refund path.
                var strongAlcoholProductsGrouped = orderStrongAlcoholProducts?.GroupBy(x => (x.ProductId, x.MenuItemId, x.ExciseStamp, x.Ean))
                    .Select(x => new StrongAlcoholProduct(x.Key.ProductId, x.Key.MenuItemId, x.Key.ExciseStamp, x.Key.Ean, x.Sum(y => y.Volume), x.Sum(y => y.Sum)))
                    .ToList();

                List<StrongAlcoholProduct> unsentStrongAlcoholProducts;
                // A refund continues if either unsent products or refundable sale data items
                // exist. A sale continues only when there are unsent products.
                if (isRefund)
                {
                    (unsentStrongAlcoholProducts, refundOrderSaleDataItems) = GetStrongAlcoholProductsForRefund(strongAlcoholProductsGrouped, frontOrder);
                    if (!unsentStrongAlcoholProducts.Any() && !refundOrderSaleDataItems.Any())
                    {
                        log.Value.Info("No unsent to UTM strong alcohol products found.");
                        return;
                    }
                }
                else
                {
                    unsentStrongAlcoholProducts = GetUnprocessedStrongAlcoholProducts(strongAlcoholProductsGrouped, frontOrder);
                    if (!unsentStrongAlcoholProducts.Any())
                    {
                        log.Value.Info("No unsent to UTM strong alcohol products found.");
                        return;
                    }
                }

                chequeTaskData = new ChequeTaskData(frontOrder.Number, currentSalesCount, chequeDateTime,
                    deviceNumber, currentSessionNumber, device.Id);
                log.Value.Info(string.Format("ChequeTaskData sessionNumber: {0}, chequeDateTime: {1}, chequeNumber: {2}, deviceNumber: {3}, orderNumber: {4}.",
                    chequeTaskData.SessionNumber, chequeTaskData.ChequeDateTime, chequeTaskData.ChequeNumber, chequeTaskData.DeviceNumber, chequeTaskData.OrderNumber));

                // UTM returns the accepted products and a set of rejected excise stamps. The
                // accepted ones are recorded before the rejection check, so a partial failure
                // still keeps what was sent.
                var (utmResponseStrongAlcoholProducts, utmErrorExciseStamps) =
                    strongAlcoholOperations.Value.GetSentToUtmStrongAlcoholProducts(unsentStrongAlcoholProducts, chequeTaskData, isRefund);

                strongAlcoholProducts = utmResponseStrongAlcoholProducts;

                SetSentToUtmClosedVolumes(strongAlcoholProducts, refundOrderSaleDataItems, frontOrder.Id, chequeTaskData, isRefund);

                // Set only after the volumes are recorded, so finally repeats the recording only
                // when the call above threw after UTM had already answered.
                isSentToUtm = true;

                if (utmErrorExciseStamps.Any())
                {
                    // Repeated rejection messages are joined once each into the message shown to
                    // the user.
                    throw new OperationCanceledException(string.Format(UIResources.UtmExciseStampsPaymentError,
                        string.Join(", ", utmErrorExciseStamps.Values.Distinct())));
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (InvalidOperationException e)
            {
                throw new OperationCanceledException(e.Message, e);
            }
            catch (Exception ex)
            {
                log.Value.Error("Fatal error in ChequeTaskProcessor.ProcessStrongAlcoholProductsIntoClosed", ex);
                PluginContext.Operations.AddErrorMessage(
                    UIResources.ErrorInRunningProcessToSendDocumentsToUtm + " " + ex.Message,
                    UIResources.NotificationStrongAlcoholPluginName);
                throw new OperationCanceledException(UIResources.ErrorInRunningProcessToSendDocumentsToUtm);
            }
            finally
            {
                // If recording failed after a UTM response, this tries it once more so sent
                // volumes are not lost. A second failure here escapes finally and replaces the
                // exception thrown above.
                if (!isSentToUtm && strongAlcoholProducts.Any() && frontOrder is not null && chequeTaskData is not null)
                {
                    SetSentToUtmClosedVolumes(strongAlcoholProducts, refundOrderSaleDataItems, frontOrder.Id, chequeTaskData, isRefund);
                }
            }
        }
        #endregion
    }
}
