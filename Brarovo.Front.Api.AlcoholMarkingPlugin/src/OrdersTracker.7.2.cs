/*
 * Reverses the marked-alcohol bookkeeping for cocktail portions when an order is returned, and
 * chooses the order a return is built from. ReturnCocktailVolumes splits cocktail sale rows by
 * whether they were sent to the server. Sent volumes are added per product to local return-volume
 * records. Unsent volumes go back to open bottles by excise stamp, and the bottle status is
 * reported to the server. ActualizeOrderSaleData then deletes fully returned stored rows and
 * reduces the rest. GetReturnOrderObject finds an active or past order, or for a storno the
 * original order holding the sale data.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Runtime.Serialization;
using Brarovo.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.BusinessLogic.CommonData;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Integration.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Integration.ParsedCodeData;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Platform;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Settings;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Helpers;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using TaskExtension = Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.TaskExtension;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public partial class OrdersTracker : IDisposable
    {
        /// <summary>
        /// Takes the sale rows of one order and ignores rows without a positive CocktailsVolume. If
        /// no rows remain, it returns before touching storage, so ActualizeOrderSaleData is not
        /// called in that case.
        /// </summary>
        void ReturnCocktailVolumes(IList<IOrderSaleDataEntityItem> orderSaleData, Guid orderId)
        {
            var orderSaleDataCocktail = orderSaleData.Where(x => x.CocktailsVolume > 0).ToList();

            if (!orderSaleDataCocktail.Any())
            {
                return;
            }

            log.Value.Info("Started ReturnCocktailVolumes.");

            // Rows already reported to the server are totalled per product, e.g. two sent rows of
            // 50 and 30 for one product give (productId, 80).
            var sentCocktailsVolumes = orderSaleDataCocktail
                .Where(x => x.IsSentToServer)
                .GroupBy(x => x.ProductId)
                .Select(x => (productId: x.Key,
                    sum: x.Sum(y => y.CocktailsVolume)))
                .ToList();

            if (sentCocktailsVolumes.Any())
            {
                // Loads only the stored return-volume records for products in this return, so
                // existing totals can be increased instead of duplicated.
                var localReturnVolumes = localReturnVolumeOperations.Value.GetLocalReturnVolumes()
                    .Where(x => sentCocktailsVolumes.Any(y => y.productId == x.ProductId))
                    .ToList();
                
                if (localReturnVolumes.Any())
                {
                    var localReturnVolumesToAdd = new List<ILocalReturnVolumeEntityItem>();

                    foreach (var sentCocktailsVolume in sentCocktailsVolumes)
                    {
                        var localReturnVolume = localReturnVolumes
                            .FirstOrDefault(x => x.ProductId == sentCocktailsVolume.productId);

                        // A product with no stored record gets a new record holding its summed
                        // volume.
                        if (localReturnVolume == null)
                        {
                            localReturnVolumesToAdd.Add(new LocalReturnVolumeEntityItem(sentCocktailsVolume.productId, sentCocktailsVolume.sum));
                            continue;
                        }

                        // Raises the loaded record in memory, e.g. stored 100 plus returned 80
                        // gives 180; UpdateLocalReturnVolumes below writes the new total.
                        localReturnVolume.CocktailsVolume += sentCocktailsVolume.sum;
                    }

                    if (localReturnVolumesToAdd.Any())
                    {
                        localReturnVolumeOperations.Value.AddLocalReturnVolumes(localReturnVolumesToAdd);

                        log.Value.Info("Added return volumes " +
                            string.Join(Environment.NewLine, 
                                localReturnVolumesToAdd.Select(x => $"productId: {x.ProductId}, cocktailsVolume: {x.CocktailsVolume}")));
                    }

                    if (localReturnVolumes.Any())
                    {
                        localReturnVolumeOperations.Value.UpdateLocalReturnVolumes(
                            localReturnVolumes.Select(x => (productId: x.ProductId, cocktailsVolume: x.CocktailsVolume)).ToArray());

                        log.Value.Info("Updated local return volumes " +
                            string.Join(Environment.NewLine, 
                                localReturnVolumes.Select(x => $"productId: {x.ProductId}, cocktailsVolume: {x.CocktailsVolume}")));
                    }
                }
                else
                {
                    // With no stored record for any of these products, every per-product sum
                    // becomes a new record.
                    localReturnVolumeOperations.Value.AddLocalReturnVolumes(sentCocktailsVolumes.Select(x => new LocalReturnVolumeEntityItem(x.productId, x.sum)).ToList());
                    log.Value.Info("Added return volumes " +
                        string.Join(Environment.NewLine,
                            sentCocktailsVolumes.Select(x => $"productId: {x.productId}, cocktailsVolume: {x.sum}")));
                }
            }
            
            // Unsent rows are grouped by excise stamp, and each summed volume is negated and
            // divided by 1000, e.g. rows of 50 and 30 on one stamp give -0.08;
            // BlockStrongAlcoholCocktailVolumes receives these signed, scaled values.
            var volumesToReturn = orderSaleDataCocktail
                .Where(x => !x.IsSentToServer)
                .GroupBy(x => x.ExciseStamp)
                .Select(x => (exciseStamp: x.Key,
                    sum: (decimal)(x.Sum(y => -y.CocktailsVolume) / 1000M)))
                .ToList();

            if (volumesToReturn.Any())
            {
                log.Value.Info("Returned volumes: " +
                               string.Join(Environment.NewLine,
                                   volumesToReturn.Select(x => $"exciseStamp: {x.exciseStamp}, cocktailsVolume: {x.sum}")));

                // The block call and the status report share one timestamp, so both refer to the
                // same moment.
                var blockTime = DateTime.Now;

                // The open bottles for the returned stamps are read before
                // BlockStrongAlcoholCocktailVolumes runs, so the list sent to the server is the
                // state loaded before that call.
                var strongAlcoholCache = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                    .Where(x => volumesToReturn.Any(y => y.exciseStamp == x.ExciseStamp)).ToList();

                openForBottlingDbOperations.Value.BlockStrongAlcoholCocktailVolumes(volumesToReturn, blockTime);
                strongAlcoholOperations.Value.SendExciseStatusDataToServer(strongAlcoholCache, blockTime, ExciseStatus.Ok);
            }

            // Runs after both branches with all cocktail rows, sent and unsent, so stored sale
            // data is reduced by what was just returned.
            ActualizeOrderSaleData(orderId, orderSaleDataCocktail);
        }

        /// <summary>
        /// Matches returnOrderSaleData to the freshly loaded stored rows by Id; stored rows with no
        /// match stay unchanged.
        /// </summary>
        void ActualizeOrderSaleData(Guid orderId, IReadOnlyCollection<IOrderSaleDataEntityItem> returnOrderSaleData) 
        {
            var orderSaleData = orderSaleDataDbOperations.Value.GetOrderSaleData(orderId);

            // A stored row is erased when the returned row carries its whole volume. Cocktail
            // volume is compared if the stored row has one; otherwise closed volume is compared.
            var orderSaleDataErase = orderSaleData.Where(x => returnOrderSaleData.Any(y => y.Id == x.Id && (x.CocktailsVolume > 0 
                                                                                                            ? x.CocktailsVolume == y.CocktailsVolume 
                                                                                                            : x.ClosedVolume == y.ClosedVolume))).ToList();

            if (orderSaleDataErase.Any())
            {
                orderSaleDataDbOperations.Value.RemoveOrderSaleData(orderSaleDataErase.Select(x => x.Id).ToList());
                log.Value.Info("Removed OrderSaleData " +
                    string.Join(Environment.NewLine, 
                        orderSaleDataErase.Select(x => $"exciseStamp: {x.ExciseStamp}, cocktailsVolume: {x.CocktailsVolume}, closedOrder: {x.ClosedVolume}, isSentToServer: {x.IsSentToServer}")));
            }

            // The same Id match with an unequal volume means a partial return, e.g. stored
            // cocktail volume 200 and returned 50.
            var orderSaleDataToUpdate = orderSaleData.Where(x => returnOrderSaleData.Any(y => y.Id == x.Id 
                                                                                              && (x.CocktailsVolume > 0 
                                                                                                    ? x.CocktailsVolume != y.CocktailsVolume
                                                                                                    : x.ClosedVolume != y.ClosedVolume))).ToList();

            if (orderSaleDataToUpdate.Any())
            {
                // Subtracts the returned row's values from both volumes, so the example above is
                // stored as 150. Closed volume is reduced too, even when only cocktail volume
                // decided the match.
                orderSaleDataDbOperations.Value.UpdateOrderSaleData(
                    orderSaleDataToUpdate.Select(x => (id: x.Id, closedVolume: x.ClosedVolume - returnOrderSaleData.First(y => y.Id == x.Id).ClosedVolume, cocktailsVolume: x.CocktailsVolume - returnOrderSaleData.First(y => y.Id == x.Id).CocktailsVolume))
                        .ToList());
                
                log.Value.Info("Updated OrderSaleData " +
                    string.Join(Environment.NewLine, 
                        orderSaleDataToUpdate.Select(x => $"exciseStamp: {x.ExciseStamp}, cocktailsVolume: {x.CocktailsVolume}, closedOrder: {x.ClosedVolume}, isSentToServer: {x.IsSentToServer}")));
            }
        }

        /// <summary>
        /// Returns the order a return should be based on, or null when there is nothing to return.
        /// </summary>
        ISerializable GetReturnOrderObject(Guid orderId)
        {
            var activeOrder = PluginContext.Operations.TryGetOrderById(orderId);
    
            // Past orders are consulted only when no active order has this id, and one that is
            // found is returned without checking stored sale data.
            if (activeOrder == null)
            {
                var pastOrder = PluginContext.Operations.GetPastOrder(orderId);

                if (pastOrder != null) {
                    log.Value.Info($"Retrieved past order by id {orderId}");
                    return pastOrder;
                }
            }

            // True for an open order that is not a storno, and also for a null activeOrder, so an
            // order neither lookup found yields null. An open order is returned only if sale data
            // is stored under its id.
            if (activeOrder?.Status != OrderStatus.Closed && activeOrder?.StornedOrderId == null)
            {
                if (orderSaleDataDbOperations.Value.GetOrderSaleData(orderId).Any())
                {
                    return activeOrder;
                }

                return null;
            }
            
            // For a storno whose original order has stored sale data, the original order replaces
            // it, since the sale rows are recorded under that id.
            if (activeOrder.StornedOrderId != null && orderSaleDataDbOperations.Value.GetOrderSaleData(activeOrder.StornedOrderId.Value).Any())
            {
                activeOrder = PluginContext.Operations.TryGetOrderById(activeOrder.StornedOrderId.Value);
            }

            // Can be null here only if the lookup of the original order above failed; the
            // localized exception then cancels the operation.
            if (activeOrder == null)
            {
                throw new OperationCanceledException(UIResources.CouldNotGetReturnOrder);
            }

            return activeOrder;
        }
    }
}
