/*
 * Undoes an order's cocktail bookkeeping after the fiscal printer reports an error. It loads the
 * order's sale rows that carry cocktail volume and splits them by IsSentToServer. Sent volumes are
 * credited back to per-product local return volumes. Unsent volumes are blocked on the
 * open-for-bottling rows with the same excise stamp. All the rows are then deleted, and every step
 * uses the lazily resolved services held in deps.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Devices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        /// <summary>
        /// Called with the failed cheque task and the printer's error. It never throws, so the
        /// caller gets no sign that a rollback failed.
        /// </summary>
        private void RollbackCocktailsOnFiscalError(ChequeTask chequeTask, ErrorResult errorResult)
        {
            try
            {
                deps.Log.Value.Info($"Fiscal printer error: '{errorResult.Message}'. Rolling back cocktails for order {chequeTask.OrderId}.");

                // Step 0: Find all cocktail-containing order lines for this order.
                var cocktailRows = deps.OrderSaleDataOperations.Value
                    .GetOrderSaleData(chequeTask.OrderId)
                    .Where(x => x.CocktailsVolume > 0)
                    .ToList();

                // With no cocktail rows, nothing is written or removed.
                if (!cocktailRows.Any())
                {
                    deps.Log.Value.Info("No cocktail OrderSaleData to roll back.");
                    return;
                }

                // DateTime.MinValue is treated as an unset time and replaced by the local current
                // time.
                var operationTime = chequeTask.OperationTime == DateTime.MinValue
                    ? DateTime.Now
                    : chequeTask.OperationTime;

                // Step 1: Find cocktail rows that were already fixed as sold (IsSentToServer=true).
                // Aggregate their cocktail volumes per product.
                var sentVolumes = cocktailRows
                    .Where(x => x.IsSentToServer)
                    .GroupBy(x => x.ProductId)
                    .Select(x => (ProductId: x.Key, CocktailsVolume: x.Sum(y => y.CocktailsVolume)))
                    .ToList();

                // Only return-volume records whose ProductId has sent volume are loaded, so
                // unrelated products are left as they are.
                if (sentVolumes.Any())
                {
                    // Add the sold volumes back to the local return volumes of those products.
                    var returnVolumes = deps.LocalReturnVolumeOperations.Value
                        .GetLocalReturnVolumes()
                        .Where(x => sentVolumes.Any(y => y.ProductId == x.ProductId))
                        .ToList();

                    var toAdd = new List<ILocalReturnVolumeEntityItem>();
                    foreach (var sv in sentVolumes)
                    {
                        // Example: sent rows of 150 and 50 for product P sum to 200, which is
                        // either added to P's existing record or becomes a new record.
                        var existing = returnVolumes.FirstOrDefault(x => x.ProductId == sv.ProductId);
                        if (existing == null)
                        {
                            toAdd.Add(new LocalReturnVolumeEntityItem(sv.ProductId, sv.CocktailsVolume));
                        }
                        else
                        {
                            // This changes the loaded record in place, so the later update call
                            // sends the already increased total.
                            existing.CocktailsVolume += sv.CocktailsVolume;
                        }
                    }

                    if (toAdd.Any())
                    {
                        // New records go through Add and existing ones through Update, so no
                        // product is written twice.
                        deps.LocalReturnVolumeOperations.Value.AddLocalReturnVolumes(toAdd);
                    }

                    if (returnVolumes.Any())
                    {
                        deps.LocalReturnVolumeOperations.Value.UpdateLocalReturnVolumes(
                            returnVolumes.Select(x => (x.ProductId, x.CocktailsVolume)).ToArray());
                    }
                }

                // Step 2: For rows that were never sold, aggregate the volume per excise stamp
                // and block it on the OpenForBottling rows. Do NOT mark IsSentToServer.
                var rawUnblockByStamp = cocktailRows
                    .Where(x => !x.IsSentToServer)
                    .GroupBy(x => x.ExciseStamp)
                    .ToDictionary(x => x.Key, x => x.Sum(y => (decimal)y.CocktailsVolume / 1000m));
                if (rawUnblockByStamp.Any())
                {
                    // Clamp unblock volume to what the OpenForBottling row actually holds.
                    var beforeUpdate = deps.OpenForBottlingDbOperations.Value
                        .GetAllOpenForBottlingProducts()
                        .Where(x => rawUnblockByStamp.ContainsKey(x.ExciseStamp))
                        .ToList();

                    var toBlock = rawUnblockByStamp
                        .Select(kv =>
                        {
                            // A stamp with no open-for-bottling row gets 0 here. That clamps its
                            // value to 0 and drops it from the list below.
                            var rowVol = beforeUpdate
                                .FirstOrDefault(p => p.ExciseStamp == kv.Key)?.CocktailsVolume ?? 0m;
                            // The sale volumes are divided by 1000 before this comparison.
                            // Example: unsent rows of 300 and 200 give 0.5; if the row holds 0.4,
                            // then -0.4 is sent.
                            var clamped = Math.Min(kv.Value, rowVol);
                            return (ExciseStamp: kv.Key, idLiters: -clamped); // negative = block
                        })
                        .Where(x => x.idLiters < 0m) // skip stamps already at 0
                        .ToList();
                    if (toBlock.Any())
                    {
                        // All the entries passed here are strictly negative.
                        deps.OpenForBottlingDbOperations.Value.BlockStrongAlcoholCocktailVolumes(toBlock, operationTime);

                        // This receives the list read before the block call, including stamps that
                        // were filtered out of toBlock.
                        deps.StrongAlcoholOperations.Value.SendExciseStatusDataToServer(beforeUpdate, operationTime, default(ExciseStatus));
                    }
                }

                // Both sent and unsent rows are removed. If an earlier step throws, this line is
                // skipped and the rows stay.
                deps.OrderSaleDataOperations.Value.RemoveOrderSaleData(cocktailRows.Select(x => x.Id).ToList());
                deps.Log.Value.Info($"Rolled back {cocktailRows.Count} cocktail OrderSaleData entries.");
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. Writes that were already made are not
                // undone.
                deps.Log.Value.Error("Error during RollbackCocktailsOnFiscalError", ex);
            }
        }
    }
}
