/*
 * Returns the cocktail volumes of an order's sale items, handling each item by whether it was
 * already sent to the server. Sent items are summed per product into local return-volume records,
 * either as new records or by raising stored ones. Unsent items are summed per excise stamp as
 * negative volumes. Those volumes are blocked in open-for-bottling storage and reported to the
 * server with decommissioning status. Last, every cocktail item is passed to
 * OrderSaleDataActualizer for the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.Data.Egais;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    internal static class CocktailVolumeReturnProcessor
    {
        internal static void ReturnCocktailVolumes(IList<IOrderSaleDataEntityItem> orderSaleData, Guid orderId,
            IPluginOperations pluginOperations, IStrongAlcoholOperations strongAlcoholOperations,
            ILocalReturnVolumeDbOperations localReturnVolume,
            IOrderSaleDataDbOperations orderSaleDataDb,
            IOpenForBottlingDbOperations openForBottlingDb,
            ILogAlcoholMarkingPlugin log)
        {
            // Only items with a positive cocktail volume take part; items with zero or negative
            // volume are left out of every step below, including the final actualization.
            var cocktailsOrderSaleData = orderSaleData.Where(x => x.CocktailsVolume > 0).ToList();
            if (!cocktailsOrderSaleData.Any())
            {
                // When the order has no cocktail volumes, nothing is logged, stored or actualized.
                return;
            }

            log.Info("Started ReturnCocktailVolumes.");

            // Sums per product, e.g. two sent items of product P with 30 and 20 give (P, 50); the
            // tuple's first element takes the name Key from the grouping, and the second is read
            // as Item2.
            var sentCocktailsVolumes = cocktailsOrderSaleData
                .Where(x => x.IsSentToServer)
                .GroupBy(x => x.ProductId)
                .Select(x => (x.Key, x.Sum(y => y.CocktailsVolume))).ToList();

            if (sentCocktailsVolumes.Any())
            {
                var localReturnVolumes = localReturnVolume.GetLocalReturnVolumes().Where(x =>
                    sentCocktailsVolumes.Any(y => y.Key == x.ProductId)).ToList();

                // When no stored record matches, the else branch stores every sum as a new record
                // in one call.
                if (localReturnVolumes.Any())
                {
                    var newLocalReturnVolumes = new List<ILocalReturnVolumeEntityItem>();
                    foreach (var sentCocktailsVolume in sentCocktailsVolumes)
                    {
                        var localReturnVolumeItem =
                            localReturnVolumes.FirstOrDefault(x => x.ProductId == sentCocktailsVolume.Key);
                        if (localReturnVolumeItem == null)
                        {
                            newLocalReturnVolumes.Add(new LocalReturnVolumeEntityItem(sentCocktailsVolume.Key,
                                sentCocktailsVolume.Item2));
                        }
                        else
                        {
                            // The stored item is only changed in memory here; the change reaches
                            // storage through UpdateLocalReturnVolumes below.
                            localReturnVolumeItem.CocktailsVolume += sentCocktailsVolume.Item2;
                        }
                    }

                    if (newLocalReturnVolumes.Any())
                    {
                        localReturnVolume.AddLocalReturnVolumes(newLocalReturnVolumes);
                        log.Info("Added return volumes " + string.Join(Environment.NewLine,
                                     newLocalReturnVolumes.Select(x =>
                                         $"productId: {x.ProductId}, cocktailsVolume: {x.CocktailsVolume}")));
                    }

                    if (localReturnVolumes.Any())
                    {
                        // Writes the new totals of the stored records as (product, volume) pairs,
                        // e.g. a stored 100 plus a sent 50 is written as 150.
                        localReturnVolume.UpdateLocalReturnVolumes(localReturnVolumes
                            .Select(x => (x.ProductId, x.CocktailsVolume)).ToArray());
                        log.Info("Updated local return volumes " + string.Join(Environment.NewLine,
                                     localReturnVolumes.Select(x =>
                                         $"productId: {x.ProductId}, cocktailsVolume: {x.CocktailsVolume}")));
                    }
                }
                else
                {
                    localReturnVolume.AddLocalReturnVolumes(sentCocktailsVolumes
                        .Select(x => new LocalReturnVolumeEntityItem(x.Key, x.Item2)).ToList());
                    log.Info("Added return volumes " + string.Join(Environment.NewLine,
                                 sentCocktailsVolumes.Select(x =>
                                     $"productId: {x.Item1}, cocktailsVolume: {x.Item2}")));
                }
            }

            var unsentCocktailsOrderSaleData = cocktailsOrderSaleData.Where(x => !x.IsSentToServer).ToList();

            if (unsentCocktailsOrderSaleData.Any())
            {
                // Groups by excise stamp and turns each sum into a negative value divided by 1000,
                // e.g. unsent items of 50 and 40 on one stamp give -0.09.
                var volumesToReturn = unsentCocktailsOrderSaleData.GroupBy(x => x.ExciseStamp)
                    .Select(x => (x.Key, x.Sum(y => (decimal) -y.CocktailsVolume / 1000))).ToList();

                if (volumesToReturn.Any())
                {
                    log.Info("Returned volumes: " + string.Join(Environment.NewLine, volumesToReturn.Select(x =>
                        $"exciseStamp: {x.Item1}, cocktailsVolume: {x.Item2}")));

                    // One timestamp is shared by the block call and the status report, so both
                    // record the same moment.
                    var sendDateTime = DateTime.Now;
                    // The matching open-for-bottling records are read before
                    // BlockStrongAlcoholCocktailVolumes runs, and those records are the ones sent.
                    var blocksToSend = openForBottlingDb.GetAllOpenForBottlingProducts().Where(x =>
                        volumesToReturn.Any(y => y.Item1 == x.ExciseStamp)).ToList();
                    openForBottlingDb.BlockStrongAlcoholCocktailVolumes(volumesToReturn, sendDateTime);
                    strongAlcoholOperations.SendExciseStatusDataToServer(blocksToSend, sendDateTime,
                        ExciseStatus.decommissioning);
                }
            }

            //sale data actualization
            OrderSaleDataActualizer.ActualizeOrderSaleData(orderId, cocktailsOrderSaleData, orderSaleDataDb, log);
        }
    }
}
