/*
 * Reconciles the cocktail volumes of strong alcohol products with per-product volumes returned
 * locally and with the order sale data stored in the database. On a cheque,
 * GetUnReturnedCocktailProducts takes the stored return volumes off the unsent products and drops
 * any product those volumes fully cover. It then writes the leftover return volumes back, deleting
 * the used-up ones, and on a sale cheque records the covered products as sale data.
 * ProcessRefundVolumes works the other way: refunded volume from sent sale rows is added to the
 * local return volumes, the sale rows are updated or removed, and the matching products leave the
 * unsent list. Both methods share the local return volume store, so volume returned by a refund is
 * used up by later cheques for the same product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    /// <summary>
    /// Keeps no state besides its three injected collaborators, and every read or write goes
    /// through the two db operation interfaces, so each call works on fresh data.
    /// </summary>
    public class CocktailVolumeProcessor : ICocktailVolumeProcessor
    {
        private readonly ILogAlcoholMarkingPlugin _log;
        private readonly ILocalReturnVolumeDbOperations _localReturnVolumeOps;
        private readonly IOrderSaleDataDbOperations _orderSaleDataOps;

        public CocktailVolumeProcessor(ILogAlcoholMarkingPlugin log, 
                                       ILocalReturnVolumeDbOperations localReturnVolumeOps, 
                                       IOrderSaleDataDbOperations orderSaleDataOps)
        {
            // Every dependency is required, so a null one fails here at construction rather than
            // at first use.
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _localReturnVolumeOps = localReturnVolumeOps ?? throw new ArgumentNullException(nameof(localReturnVolumeOps));
            _orderSaleDataOps = orderSaleDataOps ?? throw new ArgumentNullException(nameof(orderSaleDataOps));
        }

        /// <summary>
        /// Returns the unsent products that still carry volume after the stored return volumes are
        /// taken off. These are the same instances as in unsentProducts, and a kept product that
        /// matched a return volume has its Volume overwritten with the reduced amount. orderId,
        /// deviceId and chequeDateTime are used only for the sale data written for covered
        /// products.
        /// </summary>
        public List<StrongAlcoholProduct> GetUnReturnedCocktailProducts(List<StrongAlcoholProduct> unsentProducts, Guid orderId, Guid deviceId, DateTime chequeDateTime, bool isRefund)
        {
            IReadOnlyCollection<ILocalReturnVolumeEntityItem> localReturnVolumes = _localReturnVolumeOps.GetLocalReturnVolumes();

            List<StrongAlcoholProduct> unReturnedCocktailProducts = new List<StrongAlcoholProduct>();
            // Remaining return volume per product after the products seen so far in this call,
            // carried over to the next product with the same id; a value of 0 means the stored
            // volume is used up.
            Dictionary<Guid, int> returnedVolumes = new Dictionary<Guid, int>();

            foreach (var unsentProduct in unsentProducts)
            {
                // If the store holds more than one row for a product, only the first is used.
                var localReturnVolume = localReturnVolumes.FirstOrDefault(x => x.ProductId == unsentProduct.ProductId);

                if (localReturnVolume == null)
                {
                    unReturnedCocktailProducts.Add(unsentProduct);
                }
                else if (returnedVolumes.ContainsKey(localReturnVolume.ProductId))
                {
                    // A later product with the same id only takes off what is left. Example: the
                    // store holds 30 and products of 20 and 50 arrive; the first gives 20-30=-10,
                    // so it is dropped and 10 remains; the second gives 50-10=40, so it is kept
                    // with volume 40 and the remainder becomes 0.
                    var volume = unsentProduct.Volume.GetValueOrDefault() - returnedVolumes[localReturnVolume.ProductId];

                    // A result of exactly 0 takes the else branch, so a product whose volume
                    // equals the remainder is dropped with nothing left over. A null Volume counts
                    // as 0.
                    if (volume > 0)
                    {
                        unsentProduct.Volume = volume;
                        unReturnedCocktailProducts.Add(unsentProduct);
                        returnedVolumes[localReturnVolume.ProductId] = 0;
                    }
                    else
                    {
                        returnedVolumes[localReturnVolume.ProductId] = Math.Abs(volume);
                    }
                }
                else
                {
                    // The first product with this id takes off the full stored volume.
                    var volume = unsentProduct.Volume.GetValueOrDefault() - localReturnVolume.CocktailsVolume;

                    if (volume > 0)
                    {
                        unsentProduct.Volume = volume;
                        unReturnedCocktailProducts.Add(unsentProduct);
                        returnedVolumes.Add(localReturnVolume.ProductId, 0);
                    }
                    else
                    {
                        returnedVolumes.Add(localReturnVolume.ProductId, Math.Abs(volume));
                    }
                }
            }

            // When no product matched a return volume, nothing is written and every product is
            // returned unchanged.
            if (returnedVolumes.Any())
            {
                // A remainder of 0 means the return volume was used up, so its row is deleted
                // rather than stored as zero.
                if (returnedVolumes.Any(x => x.Value == 0))
                {
                    var emptyReturnVolumes = returnedVolumes.Where(x => x.Value == 0).ToList();
                    _localReturnVolumeOps.DeleteLocalReturnVolumes(emptyReturnVolumes.Select(x => x.Key).ToArray());
                    _log.Info("Deleted local return volumes: " + string.Join(Environment.NewLine, emptyReturnVolumes.Select(x => $"productId: {x.Key}, cocktailsVolume: {x.Value}")));
                }

                // A positive remainder overwrites the stored volume with the part that was not
                // used.
                if (returnedVolumes.Any(x => x.Value > 0))
                {
                    var updatedReturnVolumes = returnedVolumes.Where(x => x.Value > 0).ToList();
                    _localReturnVolumeOps.UpdateLocalReturnVolumes(
                        updatedReturnVolumes.Select(x => (productId: x.Key, cocktailsVolume: x.Value)).ToArray());

                    _log.Info("Updated local return volumes: " + string.Join(Environment.NewLine, updatedReturnVolumes.Select(x => $"productId: {x.Key}, cocktailsVolume: {x.Value}")));
                }

                // Only a sale cheque records the covered products; a refund just leaves them out
                // of the result.
                if (!isRefund)
                {
                    // Products left out of the result are the ones fully covered by return volume;
                    // their Volume was never changed, so it still holds the original amount.
                    var productsToSend = unsentProducts.Except(unReturnedCocktailProducts).ToList();
                    if (productsToSend.Any())
                    {
                        // Each covered product becomes a sale data row for this order, device and
                        // cheque time. The row gets 0, its volume (or 0 when that is null or not
                        // positive) and the flag true.
                        var saleData = productsToSend.Select(
                                                x => (IOrderSaleDataEntityItem)new OrderSaleDataEntityItem(x.ProductId,
                                                                                                           x.MenuItemId,
                                                                                                           orderId,
                                                                                                           x.ExciseStamp,
                                                                                                           chequeDateTime,
                                                                                                           0,
                                                                                                           x.Volume > 0 ? x.Volume.Value : 0,
                                                                                                           true,
                                                                                                           deviceId))
                                                     .ToList();

                        _orderSaleDataOps.AddOrderSaleData(saleData);

                        var log = saleData.Select(
                                          x => $"Added into db sent sale data, " +
                                               $"order id: {orderId}, product id: {x.ProductId}, menu id: {x.MenuItemId}, " +
                                               $"excise stamp: {x.ExciseStamp}, cheque date: {chequeDateTime}, " +
                                               $"closed volume: {x.ClosedVolume}, cocktails volume: {x.CocktailsVolume}");
                        _log.Info(string.Join(Environment.NewLine, log));
                    }
                }
            }

            return unReturnedCocktailProducts;
        }

        /// <summary>
        /// Moves refunded cocktail volume back into the local return store and updates the stored
        /// sale data. Each refund entry carries the sale data row as it should be after the refund
        /// and whether the whole row is refunded. unsentProducts is changed in place.
        /// </summary>
        public void ProcessRefundVolumes(List<(IOrderSaleDataEntityItem orderSaleData, bool isFullRefund)> orderSaleDataRefund, Guid orderId, List<StrongAlcoholProduct> unsentProducts)
        {
            // Read before the updates further down, so the join sees the stored volumes as they
            // were before this refund.
            IList<IOrderSaleDataEntityItem> saleData = _orderSaleDataOps.GetOrderSaleData(orderId);

            // Only rows already sent to the server count. A full refund returns the entry's whole
            // CocktailsVolume; otherwise the stored volume minus the new one is returned, so a
            // stored 50 and a new 30 give 20. Entries whose Id has no stored row drop out of the
            // inner join, and the results are summed per product. The list is null when
            // orderSaleDataRefund is null.
            List<(Guid productId, int cocktailsVolume)> sentCocktailsVolumes =
                orderSaleDataRefund?.Where(x => x.orderSaleData.IsSentToServer)
                                    .Join(saleData,
                                          x => x.orderSaleData.Id,
                                          y => y.Id,
                                          (x, y) => (x.orderSaleData.ProductId, x.isFullRefund ? x.orderSaleData.CocktailsVolume : y.CocktailsVolume - x.orderSaleData.CocktailsVolume))
                                    .GroupBy(x => x.ProductId)
                                    .Select(x => (productId: x.Key, cocktailsVolume: x.Sum(y => y.Item2)))
                                    .ToList();

            if (sentCocktailsVolumes != null && sentCocktailsVolumes.Any())
            {
                // Loads only the existing rows for refunded products; they are edited in memory
                // below and then written back.
                var returnLocalCocktailsVolumes = _localReturnVolumeOps.GetLocalReturnVolumes()
                    .Where(x => sentCocktailsVolumes.Any(y => y.productId == x.ProductId)).ToList();
                
                if (returnLocalCocktailsVolumes.Any())
                {
                    List<ILocalReturnVolumeEntityItem> newLocalVolumes = new List<ILocalReturnVolumeEntityItem>();
                    foreach (var sentCocktailsVolume in sentCocktailsVolumes)
                    {
                        var localCocktailsVolume =
                            returnLocalCocktailsVolumes.FirstOrDefault(x => x.ProductId == sentCocktailsVolume.productId);
                        // The product has refunded volume but no stored row yet, so a new row is
                        // created for it.
                        if (localCocktailsVolume == null)
                        {
                            newLocalVolumes.Add(new LocalReturnVolumeEntityItem(sentCocktailsVolume.productId, sentCocktailsVolume.cocktailsVolume));
                        }
                        else
                        {
                            // The existing row grows by the refunded volume; the update below
                            // saves the change.
                            localCocktailsVolume.CocktailsVolume += sentCocktailsVolume.cocktailsVolume;
                        }
                    }

                    if (newLocalVolumes.Any())
                    {
                        _localReturnVolumeOps.AddLocalReturnVolumes(newLocalVolumes);
                        _log.Info("Added local return volumes: " + string.Join(Environment.NewLine, newLocalVolumes.Select(x => $"productId: {x.ProductId}, cocktailsVolume: {x.CocktailsVolume}")));
                    }

                    if (returnLocalCocktailsVolumes.Any())
                    {
                        _localReturnVolumeOps.UpdateLocalReturnVolumes(
                            returnLocalCocktailsVolumes.Select(x => (productId: x.ProductId, cocktailsVolume: x.CocktailsVolume))
                                         .ToArray());

                        _log.Info("Updated local return volumes: " + string.Join(Environment.NewLine, returnLocalCocktailsVolumes.Select(x => $"productId: {x.ProductId}, cocktailsVolume: {x.CocktailsVolume}")));
                    }
                }
                else
                {
                    // No refunded product has a stored row yet, so every refunded volume becomes a
                    // new row.
                    _localReturnVolumeOps.AddLocalReturnVolumes(sentCocktailsVolumes.Select(x => (ILocalReturnVolumeEntityItem)new LocalReturnVolumeEntityItem(x.productId, x.cocktailsVolume)).ToList());
                    _log.Info("Added local return volumes: " + string.Join(Environment.NewLine, sentCocktailsVolumes.Select(x => $"productId: {x.productId}, cocktailsVolume: {x.cocktailsVolume}")));
                }
            }

            if (orderSaleDataRefund != null && orderSaleDataRefund.Any())
            {
                // A partial refund keeps its row, with the closed and cocktail volumes taken from
                // the refund entry.
                if (orderSaleDataRefund.Any(x => !x.isFullRefund))
                {
                    _orderSaleDataOps.UpdateOrderSaleData(
                        orderSaleDataRefund.Where(x => !x.isFullRefund).Select(x => (x.orderSaleData.Id, x.orderSaleData.ClosedVolume, x.orderSaleData.CocktailsVolume)).ToList());
                }
                // Fully refunded rows are removed.
                if (orderSaleDataRefund.Any(x => x.isFullRefund))
                {
                    _orderSaleDataOps.RemoveOrderSaleData(
                        orderSaleDataRefund.Where(x => x.isFullRefund).Select(x => x.orderSaleData.Id).ToList());
                }

                var log = orderSaleDataRefund.Select(
                                  x => !x.isFullRefund
                                           ? $"Updated in db sale data, Id: {x.orderSaleData.Id}, " +
                                             $"order id: {x.orderSaleData.OrderId}, product id: {x.orderSaleData.ProductId}, menu id: {x.orderSaleData.MenuItemId}, " +
                                             $"excise stamp: {x.orderSaleData.ExciseStamp}, cheque date: {x.orderSaleData.ChequeDate}, " +
                                             $"closed volume: {x.orderSaleData.ClosedVolume}, cocktails volume: {x.orderSaleData.CocktailsVolume}"
                                           : $"Delete in db sale data, " +
                                             $"order id: {x.orderSaleData.OrderId}, product id: {x.orderSaleData.ProductId}, menu id: {x.orderSaleData.MenuItemId}, " +
                                             $"excise stamp: {x.orderSaleData.ExciseStamp}, cheque date: {x.orderSaleData.ChequeDate}, " +
                                             $"closed volume: {x.orderSaleData.ClosedVolume}, cocktails volume: {x.orderSaleData.CocktailsVolume}");
                _log.Info(string.Join(Environment.NewLine, log));
            }

            // Products whose excise stamp matches a refunded row already sent to the server are
            // taken out of the caller's unsent list. Nothing is removed when orderSaleDataRefund
            // is null.
            unsentProducts.RemoveAll(x => orderSaleDataRefund != null && orderSaleDataRefund.Any(y => y.orderSaleData.IsSentToServer && y.orderSaleData.ExciseStamp == x.ExciseStamp));
        }
    }
}
