/*
 * Takes strong-alcohol volume back out of an order's sale records before payment.
 * ReturnPurePortionsNotInOrder picks closed sale records the order no longer needs and checks the
 * strong-alcohol config. It rolls them back through the UTM operations, applies the successful
 * part to the records and closed volumes, then cancels payment if any stamp failed.
 * ApplyCocktailReturn splits cocktail returns: records already sent to the server become
 * per-product local return volumes, while unsent ones block cocktail volume on open-for-bottling
 * products by excise stamp. In both branches the record's cocktail volume is lowered and the
 * refund flag set. GetCocktailSaleData supplies the candidate records for such returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        /// <summary>
        /// Возврат чисто разливных порций не в заказе
        /// </summary>
        internal bool ReturnPurePortionsNotInOrder(IOrder order, List<IOrderSaleDataEntityItem> closedSaleData,
            IList<IMenuItemProductInfoEntityItem> enabledRows, ChequeTaskData chequeTaskData)
        {
            // Each item pairs a sale record (Item1) with the volume to give back (Item2), which
            // the log below reports in ml.
            var returnedPortions = GetSaleDataNotNeededByOrder(order, closedSaleData, enabledRows, false);

            if (!returnedPortions.Any())
                return false;
            // 1. Если с конфигом не всё хорошо - отменяем операцию
            // 2. Возвращаем объем чисто разливной порции в УТМ и ставим над ней статус возврата разлива
            var invalidConfigErrors = deps.ConfigService.Value.GetConfig().GetStrongAlcoholConfigErrors();
            if (invalidConfigErrors.Any())
            {
                // All config errors go into one cancellation message, one per line, before
                // anything is sent to UTM.
                throw new OperationCanceledException(string.Join(Environment.NewLine, invalidConfigErrors));
            }

            var returnedUtmData = returnedPortions.Select(x => new StrongAlcoholProduct(
                x.Item1.ProductId,
                x.Item1.MenuItemId,
                x.Item1.ExciseStamp,
                null,
                x.Item2,
                0
            )).ToList();

            // Products returned here are treated as failures: their stamps are excluded from the
            // applied returns and cause the cancellation below. A null result counts as no
            // failures.
            var rollbackedUtmData = deps.StrongAlcoholOperations.Value.RollbackUtmSentProducts(returnedUtmData,
                                        chequeTaskData) ?? new List<StrongAlcoholProduct>();
            var failedStamps = rollbackedUtmData.Select(x => x.ExciseStamp).ToHashSet();
            // Filtering is by excise stamp, so one failed product excludes every portion sharing
            // that stamp.
            var successfulReturns = returnedPortions.Where(x => !failedStamps.Contains(x.Item1.ExciseStamp)).ToList();
            if (successfulReturns.Any())
            {
                var orderSalesChanged = new List<(IOrderSaleDataEntityItem, bool)>();
                foreach (var (portion, returnValue) in successfulReturns)
                {
                    portion.ClosedVolume -= returnValue;
                    // The flag marks the record refunded once nothing is left in it. For example,
                    // ClosedVolume 50 minus 50 gives 0, so it is true, unless CocktailsVolume is
                    // still above zero.
                    orderSalesChanged.Add((portion, portion.ClosedVolume <= 0 && !(portion.CocktailsVolume > 0)));
                }
                SetOrderSaleDataRefund(orderSalesChanged);

                // Volumes are negated so the refund lowers the closed volumes by exactly what was
                // returned.
                deps.StrongAlcoholOperations.Value.ProcessVolumesIntoClosed(successfulReturns
                    .Select(x => new StrongAlcoholProduct(
                        x.Item1.ProductId,
                        x.Item1.MenuItemId,
                        x.Item1.ExciseStamp,
                        null,
                        -x.Item2,
                        0))
                    .ToList(), chequeTaskData, isRefund: true);

                deps.Log.Value.Info(
                    $"Pure portions of order {order.Number} not needed anymore are returned to UTM: " +
                    string.Join(", ", successfulReturns.Select(x => $"{x.Item1.ExciseStamp}: {x.Item2} ml"))
                );
            }

            // Successful returns are already applied and logged, so a partial failure keeps them
            // yet still cancels the payment.
            if (rollbackedUtmData.Any())
            {
                deps.Log.Value.Error(
                    $"UTM return of pure portions removed from order {order.Number} FAILED for stamps: " +
                    $"{string.Join(", ", failedStamps)}. Payment is cancelled."
                );
                throw new OperationCanceledException(
                    string.Format(UIResources.PurePortionsReturnBeforePaymentError,
                        string.Join(", ", failedStamps))
                );
            }

            // Reached only with no failed stamps, so every portion succeeded and the result is
            // true.
            return successfulReturns.Any();
        }

        private List<IOrderSaleDataEntityItem> GetCocktailSaleData(Brarovo.Front.Api.Data.Orders.IOrder order)
        {
            // Storned records are included, and only those still holding cocktail volume are kept.
            return StrongAlcoholOrderVolumeCalculator.GetOrderSaleDataWithStorned(
                deps.OrderSaleDataOperations.Value, order)
                .Where(x => x.CocktailsVolume > 0)
                .ToList();
        }

        private void ApplyCocktailReturn(List<(IOrderSaleDataEntityItem, int)> toReturn, DateTime chequeDateTime)
        {
            // Records marked as sent are not touched physically; their volumes are summed per
            // product, e.g. 30 and 20 for one product give a debt of 50.
            var debtByProduct = toReturn
                .Where(x => x.Item1.IsSentToServer)
                .GroupBy(x => x.Item1.ProductId)
                .Select(x => (x.Key, x.Sum(y => y.Item2)))
                .ToList();

            if (debtByProduct.Any())
            {
                var existingDebts = deps.LocalReturnVolumeOperations.Value.GetLocalReturnVolumes()
                    .Where(x => debtByProduct.Any(y => y.Item1 == x.ProductId)).ToList();

                var newDebtDtos = new List<ILocalReturnVolumeEntityItem>();

                foreach (var debt in debtByProduct)
                {
                    var existingDebt = existingDebts.FirstOrDefault(x => x.ProductId == debt.Item1);
                    if (existingDebt == null)
                    {
                        newDebtDtos.Add(new LocalReturnVolumeEntityItem(debt.Item1, debt.Item2));
                    }
                    else
                    {
                        // Existing debts are raised in place and saved by the update call below;
                        // only new products are added.
                        existingDebt.CocktailsVolume += debt.Item2;
                    }
                }

                if (newDebtDtos.Any())
                {
                    deps.LocalReturnVolumeOperations.Value.AddLocalReturnVolumes(newDebtDtos);
                }

                if (existingDebts.Any())
                {
                    deps.LocalReturnVolumeOperations.Value.UpdateLocalReturnVolumes(
                        existingDebts.Select(x => (x.ProductId, x.CocktailsVolume)).ToArray());
                }
            }

            // Unsent records are summed per stamp and divided by 1000, so 150 and 50 on one stamp
            // give 0.2.
            var physicalByStamp = toReturn
                .Where(x => !x.Item1.IsSentToServer)
                .GroupBy(x => x.Item1.ExciseStamp)
                .Select(x => (x.Key, (decimal)x.Sum(y => y.Item2) / 1000))
                .ToDictionary(x => x.Key, x => x.Item2);
            if (physicalByStamp.Any())
            {
                var beforeUpdate = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                    .Where(x => physicalByStamp.ContainsKey(x.ExciseStamp)).ToList();
                // Each delta is capped at the product's current cocktail volume and negated.
                // Requesting 0.2 against 0.15 gives -0.15, and a stamp with no product or zero
                // volume gives 0 and is dropped.
                var deltasToReject = physicalByStamp.Select(x =>
                    (Key: x.Key,
                     Value: -Math.Min(x.Value, beforeUpdate.FirstOrDefault(p => p.ExciseStamp == x.Key)?.CocktailsVolume ?? 0)))
                    .Where(x => x.Value < 0)
                    .ToList();
                if (deltasToReject.Any())
                {
                    deps.OpenForBottlingDbOperations.Value.BlockStrongAlcoholCocktailVolumes(deltasToReject, chequeDateTime);
                    // The snapshot read before blocking is what gets sent, with the default status
                    // value.
                    deps.StrongAlcoholOperations.Value.SendExciseStatusDataToServer(beforeUpdate, chequeDateTime, default(ExciseStatus));
                }
            }

            var itemsUpdated = new List<(IOrderSaleDataEntityItem, bool)>();

            foreach (var add in toReturn)
            {
                var orderSaleEntity = add.Item1;
                var volume = add.Item2;

                orderSaleEntity.CocktailsVolume -= volume;
                // Same refund rule as for pure portions, with the roles of cocktail and closed
                // volume swapped.
                itemsUpdated.Add((orderSaleEntity,
                    orderSaleEntity.CocktailsVolume <= 0 && !(orderSaleEntity.ClosedVolume > 0)));
            }

            SetOrderSaleDataRefund(itemsUpdated);
        }
    }
}
