/*
 * Picks portions from open bottles for strong-alcohol sales and sends them to UTM one stamp at a
 * time, retrying after rejections. Before a sale or refund, it also checks that the open bottles
 * hold enough volume. Both volume checks build (product, menu item, volume, price) tuples with
 * BuildRequiredSaleVolumes and pass them to CheckRequiredVolumesAndPrompt. The refund check first
 * narrows the tuples to pairs that OrderSaleData shows as written off. ProcessSaleWithRetryLoop
 * keeps accepted products in one list across passes, and TriggerRollbackAndThrow rolls that list
 * back through UTM before throwing OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        /// <summary>
        /// Цикл подбора порций из открытых бутылок и отправки их на УТМ. При нехватке объёма пользователю предлагается
        /// открыть бутылку (<see cref="PromptOpenBottleOrThrow"/>), после чего подбор повторяется. После пяти отклонений
        /// УТМ по одной паре (продукт, точка меню) отправленные позиции откатываются и операция прерывается.
        /// </summary>
        internal List<StrongAlcoholProduct> ProcessSaleWithRetryLoop(
            List<(Guid ProductId, Guid MenuItemId, int RequiredVolume, decimal MeasuringPricePerLiter)> requiredVolumes,
            IOrder order,
            ChequeTaskData chequeTaskData,
            IViewManager viewManager,
            bool isCocktails)
        {
            // Holds every accepted portion across all passes. It is the return value, and it is
            // also the list a rollback restores in place.
            var success = new List<StrongAlcoholProduct>();
            // Счётчик отклонений УТМ по паре (продукт, точка меню).
            var utmAttempts = new Dictionary<(Guid productId, Guid menuItemId), int>();

            // Each pass recomputes what is still missing. The loop ends when nothing is missing,
            // when a pass has no UTM rejection, or when the prompt or the rollback throws.
            while (true)
            {
                // Открытые бутылки пересчитываются на каждой итерации.
                var toDeduct = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts();
                // Объёмы, уже подобранные в рамках этой итерации, общие для всех позиций продажи.
                var perSaleAccumulator = new Dictionary<string, decimal>();

                // Holds the pairs whose remaining volume was fully allocated in this pass, with
                // their chosen portions. They are sent only if no pair in the pass has a deficit.
                var requestedPortionsList = new List<(Guid productId, Guid menuItemId, int demand, decimal measuringPricePerLiter, List<(string stamp, string weightedCode, int volume)> allocatedPortions)>();
                var deficits = new List<(Guid productId, Guid menuItemId, string productName, int deficit)>();
                
                foreach (var (productId, menuItemId, requiredVolume, measuringPricePerLiter) in requiredVolumes)
                {
                    var succeededVolumeToProductId = success
                        .Where(x => x.ProductId == productId && x.MenuItemId == menuItemId)
                        .Sum(x => x.Volume.GetValueOrDefault());

                    // Example: 100 required with 60 already accepted leaves 40 to allocate in this
                    // pass. A result of zero or less means the pair is covered, so it is skipped.
                    var remainingRequiredVolume = requiredVolume - succeededVolumeToProductId;
                    
                    if (remainingRequiredVolume <= 0)
                    {
                        continue;
                    }

                    // Stamps already accepted for this pair are excluded so the allocation does
                    // not pick them again.
                    var excludedStamps = success
                        .Where(x => x.ProductId == productId && x.MenuItemId == menuItemId)
                        .Select(x => x.ExciseStamp)
                        .ToHashSet();

                    var cocktailsReturnLiters = 0m;
                    if (isCocktails)
                    {
                        // Only the first local return record for the product is used, and its
                        // CocktailsVolume is divided by 1000, so 250 becomes 0.25. Without a
                        // record the value is 0.
                        cocktailsReturnLiters = (deps.LocalReturnVolumeOperations.Value.GetLocalReturnVolumes()
                            .FirstOrDefault(x => x.ProductId == productId)?.CocktailsVolume ?? 0) / 1000m;
                    }

                    // perSaleAccumulator is shared by all pairs in the pass, so volume taken for
                    // an earlier pair is seen when allocating the later ones.
                    var (allocatedPortions, deficit) = deps.StrongAlcoholOperations.Value.CalculateDirectAllocation(
                        productId, remainingRequiredVolume, excludedStamps, isCocktails, toDeduct, cocktailsReturnLiters, perSaleAccumulator);

                    if (deficit > 0)
                    {
                        // The menu lookup only supplies a display name. If the pair is not found,
                        // the product id string is shown instead.
                        var menuItem = (isCocktails
                                ? deps.OpenForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos().ToList()
                                : deps.OpenForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos().ToList())
                            .FirstOrDefault(x => x.RawProductId == productId && x.MenuItemId == menuItemId);

                        deficits.Add((productId, menuItemId, menuItem?.RawProductName ?? productId.ToString(), deficit));
                    }
                    else
                    {
                        requestedPortionsList.Add((productId, menuItemId, remainingRequiredVolume, measuringPricePerLiter, allocatedPortions));
                    }
                }
                // One deficit discards the allocations of the whole pass. After the prompt the
                // loop starts over and re-reads the open bottles.
                if (deficits.Any())
                {
                    var deficitsAggregated = CombineUnfilledForSameProduct(deficits);
                    PromptOpenBottleOrThrow(deficitsAggregated, isCocktails, order, viewManager, utmAttempts, success, chequeTaskData);
                    continue;
                }

                // An empty list here means every pair is already covered by accepted products, so
                // nothing is left to send.
                if (!requestedPortionsList.Any())
                {
                    break;
                }

                var anyProgress = false;
                foreach (var (productId, menuItemId, demand, measuringPricePerLiter, allocatedPortions) in requestedPortionsList)
                {
                    var portionsSum = allocatedPortions.Sum(p => p.volume);
                    foreach (var (stamp, weightedCode, volume) in allocatedPortions)
                    {
                        // The per-liter price is split across the pair's portions by volume share,
                        // so the parts add up to measuringPricePerLiter. For example, 100 over
                        // portions of 30 and 20 gives 60 and 40. A zero total gives zero prices.
                        var proportionalPrice = portionsSum > 0 ? measuringPricePerLiter * volume / portionsSum : decimal.Zero;
                        var productToAttempt = new StrongAlcoholProduct(productId, menuItemId, stamp, weightedCode, volume, proportionalPrice);
                        // Cocktail portions are accepted without a UTM call, and they never mark
                        // progress, so a cocktail run ends after one sending pass.
                        if (isCocktails)
                        {
                            success.Add(productToAttempt);
                            continue;
                        }
                        // Each portion is sent alone, so one rejected stamp does not block the
                        // other portions of the same pair.
                        var (sent, rejectedDetails) = deps.StrongAlcoholOperations.Value.GetSentToUtmStrongAlcoholProducts(
                            new List<StrongAlcoholProduct> { productToAttempt }, chequeTaskData, false);
                        // If the result has neither a sent product nor rejection details, the
                        // portion is neither accepted nor counted.
                        if (sent.Any())
                        {
                            success.Add(sent.First());
                        }
                        else if (rejectedDetails.Any())
                        {
                            deps.Log.Value.Warn($"UTM rejected stamp {stamp} for product {productId}: {string.Join(", ", rejectedDetails.Values)}");
                            // The rejection count is kept per pair for the whole call, and this
                            // method only increments it. The fifth rejection for a pair rolls back
                            // all accepted products, not only that pair's.
                            var errorKey = (productId, menuItemId);
                            utmAttempts.TryGetValue(errorKey, out var attemptCount);
                            utmAttempts[errorKey] = attemptCount + 1;
                            if (utmAttempts[errorKey] >= 5)
                            {
                                TriggerRollbackAndThrow(
                                    success,
                                    chequeTaskData,
                                    string.Format(UIResources.UtmExciseStampsPaymentError, string.Join(", ", rejectedDetails.Values.Distinct())));
                            }

                            // Only a rejection marks progress. It forces another pass that
                            // reallocates the pair's shortfall, while a pass without rejections
                            // ends the loop.
                            anyProgress = true;
                        }
                    }
                }
                if (!anyProgress)
                {
                    break;
                }
            }
            return success;
        }

        private void TriggerRollbackAndThrow(
            List<StrongAlcoholProduct> successSent,
            ChequeTaskData chequeTaskData,
            string userMessage)
        {
            // Nothing is rolled back when the list is empty or there is no cheque data, but the
            // exception is still thrown.
            if (successSent.Any() && chequeTaskData != null)
            {
                // A copy is passed, and the caller's list is then refilled in place with what the
                // rollback returns, so callers holding the list see the restored state.
                var restored = deps.StrongAlcoholOperations.Value.RollbackUtmSentProducts(successSent.ToList(), chequeTaskData);
                successSent.Clear();
                successSent.AddRange(restored);
            }

            throw new OperationCanceledException(userMessage);
        }

        /// <summary>
        /// Проверяет, хватает ли объёма открытых бутылок для продажи чистых порций и коктейлей, и при нехватке предлагает открыть бутылки.
        /// </summary>
        internal void EnsureEnoughSharedVolumeOrOpenBottles(
            IOrder order, IReadOnlyList<ChequeSale> sales, IViewManager viewManager)
        {
            // Only menu entries marked IsUse take part in the sale check.
            var menu = deps.OpenForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos()
                .Where(x => x.IsUse).ToList();
            var cocktailLiquorMenu = deps.OpenForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos()
                .Where(x => x.IsUse).ToList();
            
            var required = BuildRequiredSaleVolumes(order, menu, sales, ignoreIsUse: false);
            var requiredCocktails = BuildRequiredSaleVolumes(order, cocktailLiquorMenu, sales, ignoreIsUse: false);
            // When neither pure nor cocktail volume is required, no check or prompt happens.
            if (!required.Any() && !requiredCocktails.Any())
            {
                return;
            }
            
            CheckRequiredVolumesAndPrompt(menu, cocktailLiquorMenu, required, requiredCocktails, order, viewManager, isRefund: false);
        }

        /// <summary>
        /// Перед возвратом проверяются только те пары (продукт, точка меню), по которым в OrderSaleData заказа
        /// или сторнированного им заказа есть списание: отдельно для чистых порций и для коктейлей.
        /// </summary>
        internal void EnsureEnoughVolumeForRefund(
            IOrder order,
            IReadOnlyList<ChequeSale> sales,
            IViewManager viewManager,
            bool isCocktailsByTechCard)
        {
            // Sale data of the order and of the order it reverses are merged, so the write-off can
            // be found on either one.
            var data = deps.OrderSaleDataOperations.Value.GetOrderSaleData(order.Id).ToList();
            if (order.StornedOrderId.HasValue)
            {
                data.AddRange(deps.OrderSaleDataOperations.Value.GetOrderSaleData(order.StornedOrderId.Value));
            }
            // A pair can land in both sets when it has both closed volume and cocktail volume.
            var writtenOffKeys = data
                .Where(x => x.ClosedVolume > 0)
                .Select(x => (x.ProductId, x.MenuItemId))
                .ToHashSet();
            var writtenOffKeysCocktails = data
                .Where(x => x.CocktailsVolume > 0)
                .Select(x => (x.ProductId, x.MenuItemId))
                .ToHashSet();
            // Unlike the sale check, the menu is not filtered by IsUse and ignoreIsUse is true. A
            // refund is therefore checked even for entries no longer in use, provided a write-off
            // exists.
            var menu = deps.OpenForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos().ToList();
            
            var required = FilterRefundVolumesBySaleData(order, BuildRequiredSaleVolumes(order, menu, sales, ignoreIsUse: true),
                writtenOffKeys, menu, "pure portions");

            var cocktailLiquorMenu = new List<IMenuItemProductInfoEntityItem>();
            var requiredCocktails = new List<(Guid productId, Guid menuItemId, int requiredVolume, decimal measuringPricePerLiter)>();
            // Without cocktails by tech card, empty cocktail lists are passed on and only pure
            // portions are checked.
            if (isCocktailsByTechCard)
            {
                cocktailLiquorMenu = deps.OpenForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos().ToList();
                requiredCocktails = FilterRefundVolumesBySaleData(order,
                    BuildRequiredSaleVolumes(order, cocktailLiquorMenu, sales, ignoreIsUse: true),
                    writtenOffKeysCocktails, cocktailLiquorMenu, "cocktails");
            }
            
            // This runs even when both lists are empty, unlike the sale check, which returns
            // early.
            CheckRequiredVolumesAndPrompt(menu, cocktailLiquorMenu, required, requiredCocktails, order, viewManager, isRefund: true);
        }

        /// <summary>
        /// Оставляет только те позиции возврата, пара (продукт, точка меню) которых есть среди списанных в OrderSaleData.
        /// </summary>
        private List<(Guid productId, Guid menuItemId, int requiredVolume, decimal measuringPricePerLiter)> FilterRefundVolumesBySaleData(
            IOrder order,
            List<(Guid productId, Guid menuItemId, int requiredVolume, decimal measuringPricePerLiter)> requiredVolumes,
            HashSet<(Guid productId, Guid menuItemId)> writtenOffKeys,
            IList<IMenuItemProductInfoEntityItem> menu,
            string volumeKind)
        {
            // Input order is kept, and every item is logged whether it is kept or skipped.
            var kept = new List<(Guid productId, Guid menuItemId, int requiredVolume, decimal measuringPricePerLiter)>();
            foreach (var item in requiredVolumes)
            {
                // The menu lookup only feeds the log messages, so a missing entry logs an empty
                // name and IsUse.
                var menuItem = menu.FirstOrDefault(m => m.RawProductId == item.productId && m.MenuItemId == item.menuItemId);
                if (writtenOffKeys.Contains((item.productId, item.menuItemId)))
                {
                    deps.Log.Value.Info($"Refund check of order {order.Number}: '{menuItem?.RawProductName}' ({item.productId}/{item.menuItemId}, IsUse = {menuItem?.IsUse}) " +
                              $"has a write-off in OrderSaleData ({volumeKind}) — checked, {item.requiredVolume} ml.");
                    kept.Add(item);
                }
                else
                {
                    deps.Log.Value.Info($"Refund check of order {order.Number}: '{menuItem?.RawProductName}' ({item.productId}/{item.menuItemId}, IsUse = {menuItem?.IsUse}) " +
                              "has no write-off in OrderSaleData (" + volumeKind + ") — skipped.");
                }
            }

            return kept;
        }
    }
}
