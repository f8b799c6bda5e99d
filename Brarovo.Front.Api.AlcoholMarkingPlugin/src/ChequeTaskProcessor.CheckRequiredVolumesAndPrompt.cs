/*
 * Checks whether open bottles can cover the strong-alcohol volume an order still needs. When they
 * cannot, it asks the user to open a new bottle and checks again. On each pass,
 * CheckRequiredVolumesAndPrompt reloads open stock and already-closed sale volumes and asks the
 * allocation operation how much of each requirement stays unfilled. It then merges the shortfall
 * for one product and hands it to PromptOpenBottleOrThrow, which counts attempts per product and
 * menu item in a dictionary shared across passes. RollbackPurePortionsAfterCocktailFailure
 * reverses pure portions already sent and marks as refunded only those whose stamps did not come
 * back as failed.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.UI;

using IMenuItemProductInfoEntityItem = Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.IMenuItemProductInfoEntityItem;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public sealed partial class ChequeTaskProcessor
    {
        /// <summary>
        /// Each requirement tuple gives the volume needed for one product and menu item pair. The
        /// method returns normally only when a pass finds no shortfall, and it returns at once when
        /// both lists are empty.
        /// </summary>
        internal void CheckRequiredVolumesAndPrompt(
            IList<IMenuItemProductInfoEntityItem> pureMenu,
            IList<IMenuItemProductInfoEntityItem> cocktailMenu,
            List<(Guid product, Guid menuItem, int requiredVolume, decimal virginAmount)> pureRequired,
            List<(Guid product, Guid menuItem, int requiredVolume, decimal virginAmount)> cocktailRequired,
            IOrder order,
            IViewManager viewManager,
            bool isRefund = false)
        {
            if (!pureRequired.Any() && !cocktailRequired.Any())
            {
                return;
            }

            // The retry counts outlive each pass, so the cap in PromptOpenBottleOrThrow counts
            // every dialog shown for a key during this call. successSent is only handed on to the
            // rollback.
            Dictionary<(Guid productId, Guid itemId), int> totalRetryCountPerProduct = new Dictionary<(Guid productId, Guid itemId), int>();
            List<StrongAlcoholProduct> successSent = new List<StrongAlcoholProduct>();

            // State is re-read on every pass because the bottling window shown at the end of a
            // pass may have added open volume.
            while (true)
            {
                IList<IOpenForBottlingEntityItem> allOpen = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts();
                // One dictionary is passed to every allocation call within a pass and is recreated
                // on the next pass.
                Dictionary<string, decimal> runningAllocated = new Dictionary<string, decimal>();

                List<IOrderSaleDataEntityItem> orderSaleData =
                    StrongAlcoholOrderVolumeCalculator.GetOrderSaleDataWithStorned(deps.OrderSaleDataOperations.Value, order);

                // Closed volumes are summed per product and menu item, keeping only positive rows.
                // Cocktail volumes are summed separately below.
                Dictionary<(Guid productId, Guid itemId), int> closedVolumePerProduct = orderSaleData
                    .Where(x => x.ClosedVolume > 0)
                    .GroupBy(x => (x.ProductId, x.MenuItemId))
                    .ToDictionary(g => g.Key, g => g.Sum(x => x.ClosedVolume));

                Dictionary<(Guid productId, Guid itemId), int> cocktailsVolumePerProduct = orderSaleData
                    .Where(x => x.CocktailsVolume > 0)
                    .GroupBy(x => (x.ProductId, x.MenuItemId))
                    .ToDictionary(g => g.Key, g => g.Sum(x => x.CocktailsVolume));

                List<(Guid product, Guid menuItem, string name, int shortBy, bool isCocktails)> allUnfilled
                    = new List<(Guid, Guid, string, int, bool)>();

                foreach ((Guid product, Guid menuItem, int requiredVolume, decimal virginAmount) req in pureRequired)
                {
                    closedVolumePerProduct.TryGetValue((req.product, req.menuItem), out int alreadyClosed);
                    // In a sale, only the part not yet closed is requested, for example 150
                    // required minus 100 closed gives 50. In a refund, the full 150 is requested
                    // and the closed amount is taken off the shortfall afterwards.
                    int remaining = isRefund ? req.requiredVolume : (req.requiredVolume - alreadyClosed);
                    if (remaining <= 0)
                    {
                        continue;
                    }

                    // Item2 of the result is read as the unfilled volume. Pure portions pass an
                    // empty set, a false flag and zero virgin volume.
                    var result = deps.StrongAlcoholOperations.Value.CalculateDirectAllocation(
                        req.product, remaining, new HashSet<string>(), false, allOpen,
                        decimal.Zero, runningAllocated);

                    int unfilled = result.Item2;

                    if (isRefund)
                    {
                        // Refund example: 120 unfilled minus 100 already closed leaves 20. A
                        // result below zero is clamped to 0.
                        unfilled = Math.Max(0, unfilled - alreadyClosed);
                    }

                    if (unfilled > 0)
                    {
                        // When no menu entry matches, the product Guid string is used as the
                        // display name.
                        var pure = pureMenu.FirstOrDefault(x => x.RawProductId == req.product && x.MenuItemId == req.menuItem);
                        string name = pure?.RawProductName ?? req.product.ToString();
                        allUnfilled.Add((req.product, req.menuItem, name, unfilled, false));
                    }
                }

                foreach ((Guid product, Guid menuItem, int requiredVolume, decimal virginAmount) req in cocktailRequired)
                {
                    cocktailsVolumePerProduct.TryGetValue((req.product, req.menuItem), out int alreadyClosed);
                    int remaining = isRefund ? req.requiredVolume : (req.requiredVolume - alreadyClosed);
                    if (remaining <= 0)
                    {
                        continue;
                    }

                    // The virgin amount is taken from local return volumes matched by product
                    // only, not from the tuple's virginAmount, and defaults to 0 when none is
                    // found.
                    decimal virginAmount = deps.LocalReturnVolumeOperations.Value
                                               .GetLocalReturnVolumes()
                                               .FirstOrDefault(x => x.ProductId == req.product)?.CocktailsVolume ?? 0;
                    // The amount is divided by 1000, so 500 becomes 0.5.
                    decimal virginLiters = virginAmount / 1000m;

                    var result = deps.StrongAlcoholOperations.Value.CalculateDirectAllocation(
                        req.product, remaining, new HashSet<string>(), true, allOpen,
                        virginLiters, runningAllocated);

                    int unfilled = result.Item2;

                    if (isRefund)
                    {
                        unfilled = Math.Max(0, unfilled - alreadyClosed);
                    }

                    if (unfilled > 0)
                    {
                        var coctail = cocktailMenu.FirstOrDefault(x => x.RawProductId == req.product && x.MenuItemId == req.menuItem);
                        string name = coctail?.RawProductName ?? req.product.ToString();
                        allUnfilled.Add((req.product, req.menuItem, name, unfilled, true));
                    }
                }

                // This is the only normal exit from the loop.
                if (!allUnfilled.Any())
                {
                    return;
                }

                // Each pass prompts for a single product, the one with the first shortfall. Its
                // shortfalls across menu items are summed, for example 30 pure plus 20 cocktail
                // gives 50, and the first entry's menu item is kept.
                var combined = CombineUnfilledForSameProduct(allUnfilled.Select(x => (x.product, x.menuItem, x.name, x.shortBy)).ToList());
                // The flag is true only when every shortfall for that product came from cocktails.
                // A mix of pure and cocktail shortfalls gives false.
                bool isCocktails = allUnfilled.Where(x => x.product == combined.product).All(x => x.isCocktails);
                PromptOpenBottleOrThrow(combined, isCocktails, order, viewManager, totalRetryCountPerProduct, successSent, null);
            }
        }

        private static (Guid product, Guid menuItem, string name, int shortBy) CombineUnfilledForSameProduct(
            IReadOnlyList<(Guid product, Guid menuItem, string name, int shortBy)> insufficientProducts)
        {
            // The list must not be empty. The caller only calls this after checking that
            // shortfalls exist.
            var first = insufficientProducts[0];
            var totalUnfilled = insufficientProducts
                .Where(x => x.product == first.product)
                .Sum(x => x.shortBy);
            return (first.product, first.menuItem, first.name, totalUnfilled);
        }

        internal void PromptOpenBottleOrThrow(
            (Guid product, Guid menuItem, string name, int shortBy) first,
            bool isCocktails,
            IOrder order,
            IViewManager viewManager,
            Dictionary<(Guid productId, Guid itemId), int> retryCountPerProduct,
            List<StrongAlcoholProduct> successSent,
            ChequeTaskData chequeTaskData)
        {
            // The count is incremented before the check, so calls one to four for a key can reach
            // the dialog and the fifth reaches the limit branch.
            var key = (first.product, first.menuItem);
            retryCountPerProduct.TryGetValue(key, out int prev);
            retryCountPerProduct[key] = prev + 1;

            if (retryCountPerProduct[key] >= 5)
            {
                deps.Log.Value.Warn($"Max retries ({5}) reached for product {first.product}/{first.menuItem}.");
                TriggerRollbackAndThrow(successSent, chequeTaskData, UIResources.StrongAlcoholVolumeIsNotEnoughToContinueProcess);
            }

            // Without a view manager no dialog can be shown, so an error notification is added
            // before the rollback call.
            if (viewManager == null)
            {
                deps.PluginOperations.Value.AddErrorMessage(
                    UIResources.StrongAlcoholVolumeIsNotEnoughToContinueProcess,
                    UIResources.NotificationStrongAlcoholPluginName);
                TriggerRollbackAndThrow(successSent, chequeTaskData, UIResources.StrongAlcoholVolumeIsNotEnoughToContinueProcess);
            }

            deps.Log.Value.Warn($"Insufficient volume for product '{first.name}', missing {first.shortBy} ml (attempt {retryCountPerProduct[key]}/{5}). Showing open-bottle dialog.");

            // The prompt shows the missing millilitres and the product name. Cancelling leads to
            // the rollback call.
            bool confirmed = viewManager.ShowOkCancelPopup(
                UIResources.Message,
                string.Format(UIResources.PopNewExciseStamp, first.shortBy, first.name));
            if (!confirmed)
            {
                deps.Log.Value.Info($"User cancelled opening new bottle for product '{first.name}'. Triggering rollback.");
                TriggerRollbackAndThrow(successSent, chequeTaskData, UIResources.StrongAlcoholVolumeIsNotEnoughToContinueProcess);
            }

            // The window is built for cocktail or pure bottling of this order. After it is shown,
            // control returns to the caller's loop, which re-reads stock.
            var vm = deps.OpenForBottlingViewModelFactory.Value.Invoke(isCocktails, order.Id);
            deps.WindowsShower.Value.Show(vm);
        }

        private void RollbackPurePortionsAfterCocktailFailure(
            Guid orderId,
            List<StrongAlcoholProduct> pureSentProducts,
            ChequeTaskData chequeTaskData)
        {
            // Any exception is logged and swallowed, so the caller continues whatever happens
            // here.
            try
            {
                // Only rows with positive closed volume take part. If there are none, nothing is
                // rolled back.
                List<IOrderSaleDataEntityItem> pureSale = deps.OrderSaleDataOperations.Value
                    .GetOrderSaleData(orderId)
                    .Where(x => x.ClosedVolume > 0)
                    .ToList();

                if (!pureSale.Any())
                {
                    return;
                }

                // The returned items are the ones whose rollback failed. Their excise stamps are
                // excluded from the local refund.
                var failedRollback = deps.StrongAlcoholOperations.Value
                    .RollbackUtmSentProducts(pureSentProducts, chequeTaskData);

                var rollbackFailedStamps = failedRollback.Select(x => x.ExciseStamp).ToHashSet();

                // Each remaining row is paired with true before being passed to
                // SetOrderSaleDataRefund.
                List<(IOrderSaleDataEntityItem entityItem, bool isPaid)> itemToUpdateRefund = pureSale
                    .Where(x => !rollbackFailedStamps.Contains(x.ExciseStamp))
                    .Select(x => (x, true))
                    .ToList();
                if (itemToUpdateRefund.Any())
                {
                    // Volumes are negated so the closed-volume update subtracts them, for example
                    // 50 closed becomes -50.
                    List<StrongAlcoholProduct> productsToUpdateRefund = itemToUpdateRefund
                        .Select(x => new StrongAlcoholProduct(
                            x.entityItem.ProductId,
                            x.entityItem.MenuItemId,
                            x.entityItem.ExciseStamp,
                            null,
                            -x.entityItem.ClosedVolume,
                            decimal.Zero
                        )).ToList();
                    SetOrderSaleDataRefund(itemToUpdateRefund);
                    deps.StrongAlcoholOperations.Value.ProcessVolumesIntoClosed(productsToUpdateRefund, chequeTaskData, true);
                }

                // Rows with failed stamps are left as sold, and only their count is logged.
                if (failedRollback.Any())
                {
                    deps.Log.Value.Error($"UTM rollback FAILED for {failedRollback.Count} stamps. Local state kept as sold for consistency.");
                }
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error("Error during RollbackPurePortionsAfterCocktailFailure", ex);
            }
        }
    }
}
