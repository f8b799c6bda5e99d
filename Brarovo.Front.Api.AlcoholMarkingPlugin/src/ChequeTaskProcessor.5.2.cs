/*
 * Reconciles a cheque's strong-alcohol lines against the sale records already stored for an order,
 * pooling in the records of its storned order when one is set. GetUnprocessedStrongAlcoholProducts
 * removes the volume that stored records already cover, leaving only what is uncovered.
 * GetStrongAlcoholProductsForRefund works the other way: it finds stored volume the cheque no
 * longer holds and builds negative-volume refund lines plus the records it trimmed.
 * SetOrderSaleDataPayment writes new records and logs them. The first two change the passed
 * product list and the loaded records in memory without saving them, so callers see altered Volume
 * and Sum values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Devices;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        /// <summary>
        /// Logger for each batch of records written by SetOrderSaleDataPayment; resolved on first
        /// use through Lazy.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log;

        /// <summary>
        /// Source of open-for-bottling products, whose opening dates set the order in which refund
        /// candidates are visited.
        /// </summary>
        private readonly Lazy<IOpenForBottlingDbOperations> openForBottlingDbOperations;

        /// <summary>
        /// Store of per-order sale records, read by both reconciliation methods and appended to by
        /// SetOrderSaleDataPayment.
        /// </summary>
        private readonly Lazy<IOrderSaleDataDbOperations> orderSaleDataOperations;

        /// <summary>
        /// Matches products to records on product, menu item and excise stamp. It compares
        /// CocktailsVolume when isCocktailsVolume is set and ClosedVolume otherwise. Items are
        /// removed from the passed list, and product Volume and Sum and record volumes may be
        /// lowered, so the returned list is the same instance as the input.
        /// </summary>
        private List<StrongAlcoholProduct> GetUnprocessedStrongAlcoholProducts(List<StrongAlcoholProduct> strongAlcoholProducts, IOrder order, bool isCocktailsVolume)
        {
            var orderSaleData = orderSaleDataOperations.Value.GetOrderSaleData(order.Id).ToList();
            // Records of the storned order are pooled with this order's, so volume covered on
            // either one counts.
            if (order.StornedOrderId.HasValue)
            {
                orderSaleData.AddRange(orderSaleDataOperations.Value.GetOrderSaleData(order.StornedOrderId.Value));
            }

            // With nothing stored, every product is unprocessed and the list comes back untouched.
            if (!orderSaleData.Any())
            {
                return strongAlcoholProducts;
            }

            // The first pass only takes products with a positive volume and a non-empty excise
            // stamp; the rest wait for the second pass. Iterating this copy is what lets the loop
            // remove items from strongAlcoholProducts.
            var filteredStrongAlcoholProducts = strongAlcoholProducts
                .Where(x => x.Volume > 0)
                .ToList()
                .Where(x => !string.IsNullOrEmpty(x.ExciseStamp))
                .ToList();

            foreach (var filteredStrongAlcoholProduct in filteredStrongAlcoholProducts)
            {
                // Only the first matching record is used; a record reduced in the middle branch
                // below stays available to later products with the same key.
                var orderSaleDataRecord = orderSaleData.FirstOrDefault(x =>
                    x.ProductId == filteredStrongAlcoholProduct.ProductId &&
                    x.MenuItemId == filteredStrongAlcoholProduct.MenuItemId &&
                    x.ExciseStamp == filteredStrongAlcoholProduct.ExciseStamp);

                if (orderSaleDataRecord == null)
                {
                    continue;
                }
                
                var productVolumeInDb = isCocktailsVolume ? orderSaleDataRecord.CocktailsVolume : orderSaleDataRecord.ClosedVolume;

                // Exact cover drops both the product and the record. A larger record absorbs the
                // product and keeps the rest of its volume. A smaller record is consumed and the
                // product keeps the remainder.
                if (productVolumeInDb == filteredStrongAlcoholProduct.Volume)
                {
                    strongAlcoholProducts.Remove(filteredStrongAlcoholProduct);
                    orderSaleData.Remove(orderSaleDataRecord);
                }
                else if (productVolumeInDb > filteredStrongAlcoholProduct.Volume)
                {
                    if (isCocktailsVolume)
                    {
                        orderSaleDataRecord.CocktailsVolume -= filteredStrongAlcoholProduct.Volume.Value;
                    }
                    else
                    {
                        orderSaleDataRecord.ClosedVolume -= filteredStrongAlcoholProduct.Volume.Value;
                    }
                    strongAlcoholProducts.Remove(filteredStrongAlcoholProduct);
                }
                else // productVolumeInDb < strongAlcoholProduct.Volume
                {
                    // Sum is rescaled at the old unit price: volume 50 and sum 500 against a
                    // record of 20 give unit price 10, volume 30 and sum 300. Volume is positive
                    // here, so the division is defined.
                    var oldSum = filteredStrongAlcoholProduct.Sum / filteredStrongAlcoholProduct.Volume;

                    filteredStrongAlcoholProduct.Volume -= productVolumeInDb;
                    filteredStrongAlcoholProduct.Sum = filteredStrongAlcoholProduct.Volume * oldSum;

                    orderSaleData.Remove(orderSaleDataRecord);
                }
            }

            // If every record was consumed, there is nothing left to net off.
            if (!orderSaleData.Any())
            {
                return strongAlcoholProducts;
            }
            
            // Second pass: a running volume per (MenuItemId, ProductId) key over the remaining
            // records that match a product. Each branch below brings the entry back to zero, so at
            // the comparisons it equals the current record's volume.
            var dictionaryList = new Dictionary<(Guid, Guid), int>();
            
            // Iterates a copy because products are removed inside the loop. This pass covers every
            // remaining product, including ones the first pass skipped; a product with a null
            // volume fails both comparisons and is dropped in the last branch.
            foreach (var strongAlcoholProduct in strongAlcoholProducts.ToList())
            {
                foreach (var data in orderSaleData.Where(x =>
                        x.ProductId == strongAlcoholProduct.ProductId && x.MenuItemId == strongAlcoholProduct.MenuItemId &&
                        x.ExciseStamp == strongAlcoholProduct.ExciseStamp).ToList())
                {
                    var dataCorrespondingVolume = isCocktailsVolume ? data.CocktailsVolume : data.ClosedVolume;

                    if (dictionaryList.ContainsKey((data.MenuItemId, data.ProductId)))
                    {
                        dictionaryList[(data.MenuItemId, data.ProductId)] += dataCorrespondingVolume;
                    }
                    else
                    {
                        dictionaryList.Add((data.MenuItemId, data.ProductId), dataCorrespondingVolume);
                    }
                    
                    // Example: a product of 50 against records of 30 and then 40 with the same
                    // key. The first record is removed and the product drops to 50 - 30 = 20 with
                    // its sum rescaled; the second record is left with 40 - 20 = 20 and the
                    // product is removed.
                    if (strongAlcoholProduct.Volume == dataCorrespondingVolume)
                    {
                        orderSaleData.Remove(data);
                        strongAlcoholProducts.Remove(strongAlcoholProduct);
                        dictionaryList[(data.MenuItemId, data.ProductId)] -= dataCorrespondingVolume;
                        break;
                    }
                    else if (strongAlcoholProduct.Volume > dictionaryList[(data.MenuItemId, data.ProductId)])
                    {
                        // The record is smaller than what the product still needs, so it is
                        // consumed and the product keeps the remainder at its previous unit price.
                        orderSaleData.Remove(data);

                        var oldSum = strongAlcoholProduct.Sum / strongAlcoholProduct.Volume;

                        strongAlcoholProduct.Volume =
                            strongAlcoholProduct.Volume - dictionaryList[(data.MenuItemId, data.ProductId)];
                        strongAlcoholProduct.Sum = strongAlcoholProduct.Volume * oldSum;
                        dictionaryList[(data.MenuItemId, data.ProductId)] -= dataCorrespondingVolume;
                    }
                    else
                    {
                        // The record covers the product: the record keeps the leftover volume in
                        // the selected column and the product is dropped; a null volume counts as
                        // zero.
                        var strongAlcoholVolume = strongAlcoholProduct.Volume.GetValueOrDefault();

                        dictionaryList[(data.MenuItemId, data.ProductId)] = dictionaryList[(data.MenuItemId, data.ProductId)] - strongAlcoholVolume;

                        if (isCocktailsVolume)
                        {
                            data.CocktailsVolume = dictionaryList[(data.MenuItemId, data.ProductId)];
                        }
                        else
                        {
                            data.ClosedVolume = dictionaryList[(data.MenuItemId, data.ProductId)];
                        }

                        dictionaryList[(data.MenuItemId, data.ProductId)] = 0;
                        strongAlcoholProducts.Remove(strongAlcoholProduct);
                        break;
                    }
                }
            }

            return strongAlcoholProducts;
        }
        
        /// <summary>
        /// Returns refund lines with negative volume and zero sum, plus records paired with a flag:
        /// true for records no product matched, false for records cut down to the product's volume.
        /// Matched products are removed from the passed list, and trimmed records change in memory
        /// only.
        /// </summary>
        private (List<StrongAlcoholProduct> OrderSaleDataToRefund, List<(IOrderSaleDataEntityItem saleData, bool IsSale)> orderSaleData)
            GetStrongAlcoholProductsForRefund(List<StrongAlcoholProduct> strongAlcoholProducts, IOrder order, bool isCocktailsVolume)
        {
            var orderSaleDataToRefund = new List<StrongAlcoholProduct>();
            var orderSaleData = new List<(IOrderSaleDataEntityItem saleData, bool IsSale)>();

            var actualOrderSaleData = orderSaleDataOperations.Value.GetOrderSaleData(order.Id).ToList();
            if (order.StornedOrderId.HasValue)
            {
                actualOrderSaleData.AddRange(orderSaleDataOperations.Value.GetOrderSaleData(order.StornedOrderId.Value));
            }
            
            // Without a product list there is nothing to compare: no refund lines, and every
            // loaded record is returned flagged true.
            if (strongAlcoholProducts == null)
            {
                return (null, actualOrderSaleData.Select(x => (x, true)).ToList());
            }

            // Excise stamps of open-for-bottling products that appear in the records, newest
            // opening date first.
            var exciseStamps = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                .Where(y => actualOrderSaleData.Any(z => z.ExciseStamp == y.ExciseStamp))
                .OrderByDescending(y => y.OpeningDate)
                .Select(y => y.ExciseStamp)
                .ToList();

            // Records already sent to the server come first, then records in the order of that
            // stamp list. IndexOf gives -1 for a stamp not in the list, so such records lead
            // within their group.
            actualOrderSaleData = actualOrderSaleData
                .OrderByDescending(y => y.IsSentToServer)
                .ThenBy(y => exciseStamps.IndexOf(y.ExciseStamp))
                .ToList();
            
            foreach(var saleData in actualOrderSaleData)
            {
                // Records with nothing in the selected volume column are skipped.
                if (isCocktailsVolume ? saleData.CocktailsVolume == 0 : saleData.ClosedVolume == 0)
                {
                    continue;
                }
                
                // Products are removed once matched, so a second record with the same key finds
                // none and is refunded in full.
                var correspondingStrongAlcoholProduct = strongAlcoholProducts.FirstOrDefault(x =>
                    x.ProductId == saleData.ProductId && 
                    x.MenuItemId == saleData.MenuItemId &&
                    x.ExciseStamp == saleData.ExciseStamp);

                if (correspondingStrongAlcoholProduct == null)
                {
                    // The whole record volume is refunded. It is taken from CocktailsVolume when
                    // that is positive and from ClosedVolume otherwise, whatever isCocktailsVolume
                    // says.
                    orderSaleData.Add((saleData, true));

                    orderSaleDataToRefund.Add(new StrongAlcoholProduct(
                        saleData.ProductId,
                        saleData.MenuItemId,
                        saleData.ExciseStamp,
                        null, 
                        saleData.CocktailsVolume > 0 ? -saleData.CocktailsVolume : -saleData.ClosedVolume,
                        0m));
                    continue;
                }
                
                // Positive when the record holds more than the cheque now has: a record of 70
                // against a product of 50 gives 20.
                var productVolumeInDbDifference =
                    (isCocktailsVolume ? saleData.CocktailsVolume : saleData.ClosedVolume) -
                    correspondingStrongAlcoholProduct.Volume.GetValueOrDefault();
                
                if (productVolumeInDbDifference > 0)
                {
                    if (isCocktailsVolume)
                    {
                        saleData.CocktailsVolume = correspondingStrongAlcoholProduct.Volume.GetValueOrDefault();
                    }
                    else
                    {
                        saleData.ClosedVolume = correspondingStrongAlcoholProduct.Volume.GetValueOrDefault();
                    }

                    strongAlcoholProducts.Remove(correspondingStrongAlcoholProduct);

                    // Only a record not yet sent to the server yields a refund line. The line
                    // reuses the product with its volume set to the negative difference, -20 in
                    // the example above.
                    if (!saleData.IsSentToServer)
                    {
                        correspondingStrongAlcoholProduct.Volume =
                            -productVolumeInDbDifference;
                        orderSaleDataToRefund.Add(correspondingStrongAlcoholProduct);
                    }

                    orderSaleData.Add((saleData, false));
                }
                else if (productVolumeInDbDifference == 0)
                {
                    // An exact match leaves nothing to refund. When the product holds more than
                    // the record, neither one is touched and the product stays in the list.
                    strongAlcoholProducts.Remove(correspondingStrongAlcoholProduct);
                }
            }

            return (orderSaleDataToRefund, orderSaleData);
        }

        /// <summary>
        /// Stores one record per product for the given order, cheque time and cash register. The
        /// volume goes into the cocktails column when isCocktailsVolume is set and into the closed
        /// column otherwise, the other column getting 0; a null or non-positive volume is stored as
        /// 0.
        /// </summary>
        private void SetOrderSaleDataPayment(
            List<StrongAlcoholProduct> strongAlcoholProducts,
            Guid orderId,
            DateTime chequeDateTime,
            bool isCocktailsVolume,
            Guid cashRegisterId,
            bool isSentToServer = false)
        {
            // Empty input writes and logs nothing.
            if (!strongAlcoholProducts.Any())
            {
                return;
            }
            
            var orderSaleDataRecords = strongAlcoholProducts.Select(x => new OrderSaleDataEntityItem(
                x.ProductId,
                x.MenuItemId,
                orderId,
                x.ExciseStamp,
                chequeDateTime,
                isCocktailsVolume ? 0 : (x.Volume > 0 ? x.Volume.Value : 0),
                isCocktailsVolume ? (x.Volume > 0 ? x.Volume.Value : 0) : 0,
                isSentToServer,
                cashRegisterId)).ToList<IOrderSaleDataEntityItem>();

            orderSaleDataOperations.Value.AddOrderSaleData(orderSaleDataRecords);

            // Builds one line per stored record; they are joined with newlines into a single Info
            // entry.
            var str = orderSaleDataRecords.Select(x =>
                $"Added into db sent sale data, order id: {orderId}, product id: {x.ProductId}, menu id: {x.MenuItemId}, excise stamp: {x.ExciseStamp}, cheque date: {chequeDateTime}, closed volume: {x.ClosedVolume}, cocktails volume: {x.CocktailsVolume}");
            log.Value.Info(string.Join(Environment.NewLine, str));
        }
    }
}
