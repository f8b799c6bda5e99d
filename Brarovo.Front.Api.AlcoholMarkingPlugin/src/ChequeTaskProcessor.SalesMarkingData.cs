/*
 * Matches cheque sale lines against marking data stored in an order's external data, then writes
 * formatted marking codes (and, for draught beer, recomputed price, sum and volume) into each
 * sale's Ffd12 data. For draught beer, FillSalesVersionWithLoadTTK first matches sales exactly by
 * product, amount and sum, then calls RecalculateLiterPrice twice: first requiring equal amounts,
 * then by product only. Each match flags the beer item as used and removes the sale from a working
 * list, so neither is matched again, and leftover sums collect in one extra compensation sale.
 * Packed beer goes through FillSalesWithCommonMark, and after the cash register answers,
 * ProcessPackedBeerMark stores or deletes packed-beer mark records.
 * ContinueStrongAlcoholProcessing gates strong-alcohol handling on the order's existence and
 * status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Devices;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        // Заполняет ChequeSales данными с проверкой КМ, маркировки.
        // В методе решается проблема сопоставления позиций продажи сущности ChequeSale, созданной клиентским кодом, с позицией со скана в InitializeSaleFromDataMatrixResult.
        internal List<ChequeSale> FillSalesVersionWithLoadTTK(List<ChequeSale> sales, Guid orderId, bool isRefund)
        {
            // A missing order yields null rather than the untouched input list, so callers must
            // handle null.
            var order = deps.PluginOperations.Value.TryGetOrderById(orderId);
            if (order == null)
            {
                return null;
            }
            // Draught-beer data lives under the fixed key "AlcoholMarkingPlugin"; the raw value is
            // logged before parsing so the before/after logs can be compared.
            var orderBeerExternalData = deps.PluginOperations.Value.TryGetOrderExternalDataByKey(order, "AlcoholMarkingPlugin");
            deps.Log.Value.Info($@"BeerExternalData {nameof(FillSalesVersionWithLoadTTK)} before processing: orderId = [{orderId}]; orderBeerExternalData = [{orderBeerExternalData}]; isRefund = [{isRefund}]");
            OrderBeerInfoJsonVersionWithLoadTTK loadedData = order.ReadOrderExternalData<OrderBeerInfoJsonVersionWithLoadTTK>(orderBeerExternalData);

            // No stored items also returns null, not the sales list.
            if (!loadedData.Items.Any())
            {
                return null;
            }

            // Both lists hold the same ChequeSale objects: removing from sales_fixed leaves
            // resultSales intact, while property changes on a sale show through both lists.
            var resultSales = sales.ToList();
            var sales_fixed = resultSales.ToList();

            // Each stored item gets an IsUsed flag, which the matching methods set and
            // RecalculateLiterPrice reads to skip items already handled.
            var beerItemsAndIsUsed = loadedData.Items.Select(
                    i => new BeerItemsAndIsUsed<OrderItemBeerInfoJsonVersionWithLoadTTK>
                    {
                        Value = i
                    }).ToList();

            // 1.30 Пересчет стоимости литра (передача в ФР) делаем через API.
            // Ищем сразу структуру OrderItemBeerInfoJson.
            foreach (var orderBeerDataItem in beerItemsAndIsUsed)
            {
                // The double negation means CommodityMark is null or whitespace, so only unmarked
                // sales with Ffd12 data qualify. An exact match also needs a non-zero stored
                // Volume, i.e. an item whose liter values were already computed.
                var sale = sales_fixed.FirstOrDefault(s =>
                    !string.IsNullOrWhiteSpace(s.CommodityMark) == false
                    && s.Ffd12 != null
                    && s.ProductId == orderBeerDataItem.Value.ProductId
                    && s.Amount == orderBeerDataItem.Value.Amount
                    && s.Sum == orderBeerDataItem.Value.ResultSum
                    && orderBeerDataItem.Value.Volume != decimal.Zero
                );

                // Unmatched items stay unused and are retried by the two RecalculateLiterPrice
                // passes below.
                if (sale == null)
                {
                    deps.Log.Value.Warn("ExternalDataItem not found in ChequeSales: by ProductId, Sum, Amount");
                    continue;
                }

                // Copies the stored liter price, result sum and volume onto the sale and removes
                // it from sales_fixed.
                SetFfdDataAndUpdateSaleAndBeerItemIsUsed(orderBeerDataItem, sale, sales_fixed, isRefund);
            }

            // The stricter pass (same amount) runs first so equal-quantity pairs are taken before
            // the product-only pass can pair them differently; the second pass receives the first
            // pass's compensation sale so one line accumulates both passes' remainders.
            var discountSale = RecalculateLiterPrice(sales_fixed, beerItemsAndIsUsed, isCompareAmount: true, isRefund);
            discountSale = RecalculateLiterPrice(sales_fixed, beerItemsAndIsUsed, isCompareAmount: false, isRefund, discountSale);

            // The compensation line is appended to resultSales only, and only when its accumulated
            // Sum is non-zero, so remainders that cancel out add no line.
            if (discountSale != null && discountSale.Sum != 0)
            {
                resultSales.Add(discountSale);
                deps.Log.Value.Info($@"Created rounding {nameof(ChequeSale)}: Amount - {discountSale.Amount}, Sum - {discountSale.Sum}");
            }

            // loadedData is serialized after processing, so this log shows the LiterPrice,
            // ResultSum and Volume written by RecalculateLiterPrice.
            deps.Log.Value.Info($@"BeerExternalData {nameof(FillSalesVersionWithLoadTTK)} after processing: orderId = [{orderId}]; orderBeerExternalData = [{JsonConverter.SerializeToString(loadedData)}]; isRefund = [{isRefund}]");

            return resultSales;
        }

        // Заполняет ChequeSales данными с проверкой КМ, маркировки.
        // В методе решается проблема сопоставления позиций продажи сущности ChequeSale, созданной клиентским кодом, с позицией со скана в InitializeSaleFromDataMatrixResult.
        internal List<ChequeSale> FillSalesWithCommonMark(List<ChequeSale> sales, Guid orderId, string externalDataKey, bool isRefund)
        {
            var order = deps.PluginOperations.Value.TryGetOrderById(orderId);
            if (order == null)
            {
                return null;
            }
            // The external-data key comes from the caller and is passed to the reader as well.
            var orderPackedBeerExternalData = deps.PluginOperations.Value.TryGetOrderExternalDataByKey(order, externalDataKey);
            deps.Log.Value.Info($@"externalDataKey = {externalDataKey}; ExternalData {nameof(FillSalesWithCommonMark)}: orderId = [{orderId}]; orderPackedBeerExternalData = [{orderPackedBeerExternalData}]; isRefund = [{isRefund}]");

            var loadedData = order.ReadOrderExternalData<OrderCommonMarkInfoJson>(orderPackedBeerExternalData, externalDataKey);
            if (!loadedData.Items.Any())
            {
                return null;
            }

            var resultSales = sales.ToList();
            var sales_fixed = resultSales.ToList();

            // 1.20 Проставляем КМки всем продажам, чтобы клиент мог фильтровать по ним
            // Штучное пиво (не разливное)
            foreach (var orderDataItem in loadedData.Items)
            {
                // Every unmarked sale of the product is tagged, not just the first. Nothing is
                // removed from sales_fixed here, so when two items share a ProductId the second
                // formats over the MarkingCode the first produced.
                var foundItems = sales_fixed.Where(s => !string.IsNullOrWhiteSpace(s.CommodityMark) == false && s.Ffd12 != null && s.ProductId == orderDataItem.ProductId).ToList();

                if (!foundItems.Any())
                {
                    deps.Log.Value.Warn("ExternalDataItem not found in ChequeSales: by ProductId");
                    continue;
                }

                foreach (var item in foundItems)
                {
                    SetFfdDataPackedBeer(orderDataItem, item, isRefund);
                }
            }

            // Returns the caller's sales (same objects) with Ffd12 marking codes updated in place.
            return resultSales;
        }

        /// <summary>
        /// Pairs each unused draught-beer item with the first remaining sale of its product,
        /// recomputes volume, liter price and sum from that sale, and returns the compensation sale
        /// holding the amounts that did not fit.
        /// </summary>
        internal ChequeSale RecalculateLiterPrice(
            IList<ChequeSale> notUsedSales,
            IReadOnlyCollection<BeerItemsAndIsUsed<OrderItemBeerInfoJsonVersionWithLoadTTK>> beerItemsAndIsUsed,
            bool isCompareAmount,
            bool isRefund,
            ChequeSale discountSale = null)
        {
            var discountSaleCopmensationOfErrorId = 1;

            // Items matched in the exact loop or the previous pass are filtered out here.
            foreach (var orderBeerDataItem in beerItemsAndIsUsed.Where(i => !i.IsUsed)) // Отсеиваем то, что по какой-то причине уже для себя отбрили (с первого прохода)
            {
                // With isCompareAmount false the amount test is skipped, so any remaining unmarked
                // sale of the product matches.
                var foundSale = notUsedSales.FirstOrDefault(s =>
                    !string.IsNullOrWhiteSpace(s.CommodityMark) == false
                    && s.Ffd12 != null
                    && s.ProductId == orderBeerDataItem.Value.ProductId
                    && (isCompareAmount == false || s.Amount == orderBeerDataItem.Value.Amount)
                );

                if (foundSale == null)
                {
                    deps.Log.Value.Warn("ExternalDataItem not found in ChequeSales: by ProductId" + (isCompareAmount ? ", Amount" : ""));
                    continue;
                }

                // The pricing helper needs both values; such an item stays unused and the sale
                // stays in the list.
                if (foundSale.Sum == null || foundSale.Amount == null)
                {
                    deps.Log.Value.Warn($@"ExternalDataItem found in ChequeSales by ProductId{(isCompareAmount ? ", Amount" : "")}, but sale.Sum = [{foundSale.Sum}], sale.Amount = [{foundSale.Amount}]");
                    continue;
                }

                // The compensation sale is created lazily at the first usable match and copies
                // section, VAT, tax, transfer type, contractor and taxability from that sale only;
                // remainders from later sales are added to it unchanged.
                if (discountSale == null)
                {
                    var sale = new ChequeSale(
                        "Погрешность пересчета разливного пива",
                        null,
                        0,
                        discountSaleCopmensationOfErrorId,
                        null,
                        foundSale.Section,
                        foundSale.Vat,
                        0,
                        0,
                        0,
                        foundSale.TaxId,
                        foundSale.TransferType
                    )
                    {
                        Ffd12 = new Ffd12ChequeSaleData(null),
                        Contractor = foundSale.Contractor,
                        ItemCategory = "1",
                        IsTaxable = foundSale.IsTaxable,
                        IsCalculated = foundSale.IsCalculated
                    };

                    discountSale = sale;
                }

                // Amount and sum come from the sale, portion volume from the stored item;
                // notFittingSum is the part of the sum the helper could not place into resultSum.
                var (volume, literPrice, resultSum, notFittingSum) = BeerPricingHelper.CalculateVolumeSumAndLiterPrice(foundSale.Amount.Value, orderBeerDataItem.Value.PortionVolume, foundSale.Sum.Value);

                // Results are written back into the stored item so the following call copies them
                // onto the sale and the caller's final log shows them.
                orderBeerDataItem.Value.LiterPrice = literPrice;
                orderBeerDataItem.Value.ResultSum = resultSum;
                orderBeerDataItem.Value.Volume = volume;

                // Sum and Price grow together by each remainder, e.g. remainders 0.02 and -0.01
                // from two sales leave both at 0.01.
                if (notFittingSum != decimal.Zero)
                {
                    discountSale.Sum += notFittingSum;
                    discountSale.Price += notFittingSum;
                }

                // Removing foundSale from notUsedSales (sales_fixed in
                // FillSalesVersionWithLoadTTK) keeps the second pass from reusing it.
                SetFfdDataAndUpdateSaleAndBeerItemIsUsed(orderBeerDataItem, foundSale, notUsedSales, isRefund);
            }

            return discountSale;
        }

        /// <summary>
        /// Overload for the LoadTTK items: replaces the sale's price, sum and amount with the
        /// item's liter price, result sum and volume before formatting the mark.
        /// </summary>
        internal void SetFfdDataAndUpdateSaleAndBeerItemIsUsed(
            BeerItemsAndIsUsed<OrderItemBeerInfoJsonVersionWithLoadTTK> orderBeerDataItem,
            ChequeSale sale,
            IList<ChequeSale> notUsedSales,
            bool isRefund)
        {
            // The matching queries already require Ffd12, so this throw only triggers for other
            // callers; it comes before any field is changed.
            if (sale.Ffd12 == null)
            {
                throw new InvalidOperationException("Ffd12 is null.");
            }

            // These assignments must precede the mark formatting, which reads the item's Volume;
            // the sale's Amount becomes that volume.
            sale.Price = orderBeerDataItem.Value.LiterPrice;
            sale.Sum = orderBeerDataItem.Value.ResultSum;
            sale.Amount = orderBeerDataItem.Value.Volume;

            // The current MarkingCode is passed in and replaced by the formatted result combining
            // it with the item's commodity mark.
            sale.Ffd12.MarkingCode = deps.FiscalRegisterHelper.Value.GetFormattedCommodityMarkAndAttributesDraughtBeer(sale.Ffd12.MarkingCode, orderBeerDataItem.Value.CommodityMark, orderBeerDataItem.Value.Volume, isRefund);

            orderBeerDataItem.IsUsed = true;
            // Требуется при последующих проходах по чеку для убирания из коллекции найденных позиций
            notUsedSales.Remove(sale);
        }

        /// <summary>
        /// Overload for OrderItemBeerInfoJson items: price, sum and amount stay unchanged, and the
        /// sale's own Amount (0 when null) is used as the quantity in the mark.
        /// </summary>
        internal void SetFfdDataAndUpdateSaleAndBeerItemIsUsed(
            BeerItemsAndIsUsed<OrderItemBeerInfoJson> orderBeerDataItem,
            ChequeSale sale,
            List<ChequeSale> notUsedSales,
            bool isRefund)
        {
            if (sale.Ffd12 == null)
            {
                throw new InvalidOperationException("Ffd12 is null.");
            }

            sale.Ffd12.MarkingCode = deps.FiscalRegisterHelper.Value.GetFormattedCommodityMarkAndAttributesDraughtBeer(sale.Ffd12.MarkingCode, orderBeerDataItem.Value.CommodityMark, sale.Amount.GetValueOrDefault(), isRefund);

            orderBeerDataItem.IsUsed = true;
                // Требуется при последующих проходах по чеку для убирания из коллекции найденных позиций
            notUsedSales.Remove(sale);
        }

        /// <summary>
        /// Packed beer uses the item's GTIN and the sale's Amount (0 when null); no used flag or
        /// list removal is involved, so the same item can mark many sales.
        /// </summary>
        internal void SetFfdDataPackedBeer(OrderItemCommonMarkInfoJson orderBeerDataItem, ChequeSale sale, bool isRefund)
        {
            if (sale.Ffd12 == null)
            {
                throw new InvalidOperationException("Ffd12 is null.");
            }

            sale.Ffd12.MarkingCode = deps.FiscalRegisterHelper.Value.GetFormattedGtinAndAttributesForCommonMark(sale.Ffd12.MarkingCode, orderBeerDataItem.Gtin, sale.Amount.GetValueOrDefault(), isRefund);
        }

        // Штучное пиво (не разливное) сохранение шк и суммы продажи
        internal void ProcessPackedBeerMark(ChequeTask chequeTask, ICashRegisterInfo device, PostResult result)
        {
            // Any exception below becomes a UI error notification plus a log entry and never
            // reaches the caller.
            try
            {
                // Writing packed-beer marks is skipped entirely unless enabled in configuration.
                if (!deps.ConfigService.Value.GetConfig().IsSendPackedBeerEgaisWriteOffActs)
                {
                    return;
                }

                deps.Log.Value.Info($@"Started {nameof(ProcessPackedBeerMark)}. chequeTask.IsRefund = [{chequeTask.IsRefund}]");
                var order = deps.PluginOperations.Value.TryGetOrderById(chequeTask.OrderId);
                if (order == null)
                {
                    return;
                }

                // Stops only when the device data could not be read and the result is an
                // ErrorResult; a failed read with any other result continues with the out values
                // as returned, which is why a zero session number is checked later.
                if (!deps.StrongAlcoholOperations.Value.TryGetDataFromDevice(device, result, out var payModuleSessionNumber, out var kizSessionNumber, out _, out _))
                {
                    if (result is ErrorResult errorResult)
                    {
                        deps.Log.Value.Info($@"{nameof(ProcessPackedBeerMark)}: received error in cash register result. {errorResult.Message}");
                        return;
                    }
                }

                // A refund deletes every packed-beer mark record of the order and returns before
                // the external data is read; a removal failure is only logged as a warning.
                if (chequeTask.IsRefund)
                {
                    try
                    {
                        deps.PackedBeerMarkSaleDbOperations.Value.RemovePackedBeerMarksByOrderId(chequeTask.OrderId);
                        return;
                    }
                    catch (DbRemoveCommonMarkSaleException ex)
                    {
                        deps.Log.Value.Warn("Cant remove PackedBeerMarks: " + ex.Message); 
                        return;
                    }
                }

                // Packed-beer data is read under its own fixed key, separate from the draught-beer
                // key.
                var orderPackedBeerExternalData = deps.PluginOperations.Value.TryGetOrderExternalDataByKey(order, "PackedBeerAlcoholMarkingPlugin");
                deps.Log.Value.Info($@"ExternalData {nameof(ProcessPackedBeerMark)}: orderId = [{chequeTask.OrderId}]; orderPackedBeerExternalData = [{orderPackedBeerExternalData}]");

                var loadedData = order.ReadOrderExternalData<OrderCommonMarkInfoJson>(orderPackedBeerExternalData, "PackedBeerAlcoholMarkingPlugin");
                if (!loadedData.Items.Any())
                {
                    return;
                }

                // A zero session number is only warned about; records are still written with "0"
                // as the session.
                if (kizSessionNumber == 0)
                {
                    deps.Log.Value.Warn($"SessionNumber is {kizSessionNumber}.");
                }

                // Each sale looks up the first stored item with its ProductId, so several sales of
                // one product each create their own records.
                foreach (var sale in chequeTask.Sales)
                {
                    var item = loadedData.Items.FirstOrDefault(i => i.ProductId == sale.ProductId);

                    if (item == null)
                    {
                        continue;
                    }

                    // Fractional quantities are skipped because the count is stored as an int: 2.5
                    // truncates to 2 and is skipped, 3.0 passes. A null Amount reads as 0, passes,
                    // and is stored as 0.
                    if (sale.Amount.GetValueOrDefault() != Math.Truncate(sale.Amount.GetValueOrDefault()))
                    {
                        deps.Log.Value.Warn($"Amount of sale with product id [{sale.ProductId}] = {sale.Amount} is not integer.");
                        continue;
                    }

                    // An unset operation time (default DateTime) is replaced with the current
                    // local time.
                    deps.PackedBeerMarkSaleDbOperations.Value.CreatePackedBeerMarkSales(
                        item.ProductId,
                        chequeTask.OperationTime == default ? DateTime.Now : chequeTask.OperationTime,
                        chequeTask.OrderId,
                        kizSessionNumber.ToString(),
                        (int)sale.Amount.GetValueOrDefault());
                }
            }
            catch (Exception e)
            {
                deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorWhileProcessCommonMark, UIResources.NotificationCommonMarkPluginName);
                deps.Log.Value.Error($@"Error while {nameof(ProcessPackedBeerMark)}.", e);
            }
        }

        /// <summary>
        /// Returns true only for an existing order that passes the refund status check; order is
        /// assigned even when false is returned.
        /// </summary>
        internal bool ContinueStrongAlcoholProcessing(Guid orderId, bool isRefund, out IOrder order)
        {
            order = deps.PluginOperations.Value.TryGetOrderById(orderId);
            if (order == null)
            {
                deps.Log.Value.Warn($"Order by id: {orderId} not found!");
                return false;
            }

            // В случае возврата после внесения заказа на список в WriteOff записей для отправки попадал IOrder.Id из предыдущего заказа на кассе, возвращается null или заказ на кухне.
            if (isRefund && !(order.Status == OrderStatus.New || order.Status == OrderStatus.Bill))
            {
                deps.Log.Value.Warn($@"Order status: {order.Status}, returning!");
                return false;
            }

            return true;
        }
    }
}
