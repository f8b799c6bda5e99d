/*
 * Writes off strong alcohol poured into cocktails after a cheque is done, or reverses that
 * write-off on a refund. The method checks the cocktails setting and the device result, loads the
 * order and its strong alcohol products, then splits into a sale path and a refund path. The sale
 * path keeps unprocessed, unreturned products and records payment sale data. The refund path sums
 * volumes already sent to the server into per-product local return volumes and marks the refund
 * sale data. Both paths then block the remaining cocktail volumes and send an excise status for
 * matching open-for-bottling products.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Devices;
using ExciseStatus = Brarovo.Front.Api.Data.Egais.ExciseStatus;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        /// <summary>
        /// Returns early with nothing changed when the setting is off, the device reported an
        /// error, the order is not found or no products are left to process.
        /// </summary>
        public void ProcessStrongAlcoholProductsIntoCocktails(ChequeTask chequeTask, ICashRegisterInfo device,
            PostResult result)
        {
            // Stays null on the sale path. On the refund path it holds sale data entries, each
            // paired with a flag that selects which volume counts as returned in the join below.
            List<(IOrderSaleDataEntityItem, bool)> orderSaleDataRefund = null;
            try
            {
                log.Value.Info("Started AfterDoChequeAction");

                if (!configService.Value.GetConfig().IsCocktailsByTechCard)
                {
                    log.Value.Info("Use into cocktails setting is off.");
                    return;
                }

                // A failed fiscal result stops processing, so nothing is written off for that
                // cheque. The user gets a notification that names the device.
                if (result is ErrorResult res)
                {
                    log.Value.Info($"AfterDoChequeAction: received error in cash register result: " +
                                   $"'{device.Name}'. {res.Message}");
                    PluginContext.Operations.AddErrorMessage(
                        string.Format(UIResources.FiscalDataError, device.Name),
                        UIResources.NotificationStrongAlcoholPluginName);
                    return;
                }

                var order = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);

                if (order == null)
                    return;

                var strongAlcoholProducts = GetStrongAlcoholProducts(chequeTask, order, true);

                // Refund handling applies only when the cheque is a refund and some stored sale
                // data for the order has a positive cocktails volume. A refund without such data
                // is handled by the sale branch below.
                var isNeedToHandleRefund = chequeTask.IsRefund && orderSaleDataOperations.Value
                                               .GetOrderSaleData(chequeTask.OrderId)
                                               .Any(x => x.CocktailsVolume > 0);

                if (!isNeedToHandleRefund)
                {
                    // The empty-products check runs only outside refund handling, because a refund
                    // may still have sale data to mark even when it has no products.
                    if (strongAlcoholProducts == null || !strongAlcoholProducts.Any())
                    {
                        log.Value.Info("AfterDoCheck -> No strong alcohol data found to process cocktails volume!");
                        return;
                    }
                }

                List<StrongAlcoholProduct> strongAlcoholProductsIntoCocktails;
                if (isNeedToHandleRefund)
                {
                    var refundProducts = GetStrongAlcoholProductsForRefund(strongAlcoholProducts, order, true);
                    strongAlcoholProductsIntoCocktails = refundProducts.Products;
                    orderSaleDataRefund = refundProducts.OrderSaleData;

                    // Stops only when both the refund products and the refund sale data are empty.
                    if (!strongAlcoholProductsIntoCocktails.Any() && !orderSaleDataRefund.Any())
                    {
		                log.Value.Info($"No unsent to UTM strong alcohol products found.");
                        return;
                    }
                }
                else
                {
                    strongAlcoholProductsIntoCocktails =
                        GetUnprocessedStrongAlcoholProducts(strongAlcoholProducts, order, true);

                    if (!strongAlcoholProductsIntoCocktails.Any())
                    {
                        log.Value.Info("No written off into cocktail strong alcohol products found.");
                        return;
                    }
                }

                // An unset operation time (default DateTime) falls back to the local current time.
                // This time is used for the sale data, the blocking and the status sent.
                var operationTime = chequeTask.OperationTime == default(DateTime)
                    ? DateTime.Now
                    : chequeTask.OperationTime;

                if (isNeedToHandleRefund)
                {
                    var orderSaleData = orderSaleDataOperations.Value.GetOrderSaleData(order.Id);

                    // Only entries already sent to the server count. Each one is joined by Id to
                    // the freshly read sale data. When its flag is true, the entry's own volume is
                    // taken. Otherwise the stored volume minus the entry's volume is taken, for
                    // example 0.5 stored and 0.2 in the entry gives 0.3. The results are then
                    // summed per product.
                    var sentCocktailsVolumes = orderSaleDataRefund?
                        .Where(x => x.Item1.IsSentToServer)
                        .Join(orderSaleData,
                            x => x.Item1.Id,
                            y => y.Id,
                            (x, y) => (x.Item1.ProductId, x.Item2 ? x.Item1.CocktailsVolume : y.CocktailsVolume - x.Item1.CocktailsVolume))
                        .GroupBy(x => x.ProductId)
                        .Select(x => (x.Key, x.Sum(y => y.Item2)))
                        .ToList();

                    if (sentCocktailsVolumes != null && sentCocktailsVolumes.Any())
                    {
                        // Local return volumes
                        var localReturnVolumes = localReturnVolumeOperations.Value.GetLocalReturnVolumes()
                            .Where(x => sentCocktailsVolumes.Any(y => y.Item1 == x.ProductId)).ToList();
                        // Products that already have a record are increased in place and saved
                        // through one update. Products without a record get new ones. For example,
                        // a stored 1.0 for a product plus 0.3 sent gives 1.3.
                        if (localReturnVolumes.Any())
                        {
                            var localReturnVolumesToAdd = new List<ILocalReturnVolumeEntityItem>();
                            foreach (var sentCocktailsVolume in sentCocktailsVolumes)
                            {
                                var localReturnVolume =
                                    localReturnVolumes.FirstOrDefault(x => x.ProductId == sentCocktailsVolume.Item1);
                                if (localReturnVolume == null)
                                {
                                    localReturnVolumesToAdd.Add(new LocalReturnVolumeEntityItem(sentCocktailsVolume.Item1,
                                        sentCocktailsVolume.Item2));
                                }
                                else
                                {
                                    localReturnVolume.CocktailsVolume += sentCocktailsVolume.Item2;
                                }
                            }

                            if (localReturnVolumesToAdd.Any())
                            {
                                localReturnVolumeOperations.Value.AddLocalReturnVolumes(localReturnVolumesToAdd);
                                log.Value.Info("Added local return volumes: " + string.Join(Environment.NewLine,
                                                   localReturnVolumesToAdd.Select(x =>
                                                       $"productId: {x.ProductId}, " +
                                                       $"cocktailsVolume: {x.CocktailsVolume}")));
                            }

                            // Every matched record is written back, including any whose product
                            // had no sent volume in this refund.
                            if (localReturnVolumes.Any())
                            {
                                localReturnVolumeOperations.Value.UpdateLocalReturnVolumes(localReturnVolumes
                                    .Select(x => (x.ProductId, x.CocktailsVolume)).ToArray());
                                log.Value.Info("Updated local return volumes: " + string.Join(Environment.NewLine,
                                                   localReturnVolumes.Select(x =>
                                                       $"productId: {x.ProductId}, " +
                                                       $"cocktailsVolume: {x.CocktailsVolume}")));
                            }
                        }
                        else
                        {
                            // With no existing records, every summed volume is added as a new
                            // record.
                            localReturnVolumeOperations.Value.AddLocalReturnVolumes(
                                sentCocktailsVolumes.Select(x => new LocalReturnVolumeEntityItem(x.Item1, x.Item2))
                                    .ToList<ILocalReturnVolumeEntityItem>());
                            log.Value.Info("Added local return volumes: " + string.Join(Environment.NewLine,
                                               sentCocktailsVolumes.Select(x =>
                                                   $"productId: {x.Item1}, " +
                                                   $"cocktailsVolume: {x.Item2}")));
                        }
                    }

                    // Products whose excise stamp matches a refund entry already sent to the
                    // server are dropped, so only the rest are blocked and reported below.
                    SetOrderSaleDataRefund(orderSaleDataRefund);
                    strongAlcoholProductsIntoCocktails.RemoveAll(x => orderSaleDataRefund != null &&
                                                                      orderSaleDataRefund.Any(y =>
                                                                          y.Item1.IsSentToServer &&
                                                                          y.Item1.ExciseStamp == x.ExciseStamp));
                }
                else
                {
                    // The list is narrowed through GetUnReturnedCocktailProducts, and payment sale
                    // data is written only for the products that remain.
                    strongAlcoholProductsIntoCocktails = GetUnReturnedCocktailProducts(
                        strongAlcoholProductsIntoCocktails, order.Id, device.Id, operationTime, false);

                    if (strongAlcoholProductsIntoCocktails.Any())
                    {
                        SetOrderSaleDataPayment(strongAlcoholProductsIntoCocktails, order.Id, operationTime, true,
                            device.Id, false);
                    }
                }

                if (strongAlcoholProductsIntoCocktails.Any())
                {
                    // The volume is divided by 1000 as a decimal, so 500 becomes 0.5. A null
                    // volume becomes 0.
                    var cocktailsVolumes = strongAlcoholProductsIntoCocktails
                        .Select(x => (x.ExciseStamp, (decimal)x.Volume.GetValueOrDefault() / 1000)).ToList();

                    // Only open-for-bottling records whose excise stamp is among the cocktail
                    // products are reported. They are read before the volumes are blocked.
                    var openForBottlingProducts = openForBottlingDbOperations.Value
                        .GetAllOpenForBottlingProducts()
                        .Where(x => cocktailsVolumes.Any(y => y.ExciseStamp == x.ExciseStamp)).ToList();

                    openForBottlingDbOperations.Value.BlockStrongAlcoholCocktailVolumes(cocktailsVolumes,
                        operationTime);

                    // The refund path reports a canceled cocktail write-off, and the sale path
                    // reports a cocktail write-off.
                    strongAlcoholOperations.Value.SendExciseStatusDataToServer(openForBottlingProducts, operationTime,
                        isNeedToHandleRefund ? ExciseStatus.WriteOffCanceledCocktails : ExciseStatus.WriteOffCocktails);
                }

                // Logged on both paths, also when the list ended up empty and nothing was blocked
                // or sent.
                log.Value.Info("Cocktails volumes are successfully written off locally in plugin.");
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into a user notification rather than rethrown,
                // so the caller continues after a failure here.
                log.Value.Error("Error in ChequeTaskProcessor.AfterDoChequeAction", ex);
                PluginContext.Operations.AddErrorMessage(UIResources.ErrorWhileProcessingDataIntoCocktails,
                    UIResources.NotificationStrongAlcoholPluginName);
            }
        }
    }
}
