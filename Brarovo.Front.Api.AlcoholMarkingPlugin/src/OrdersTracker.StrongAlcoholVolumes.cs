/*
 * Works out which opened strong-alcohol bottles cover each order item's volume and records those
 * bottles in the order's external data. FillStrongAlcoholVolumeData compares the item with its
 * stored entry and computes the volume still unrecorded. It then checks this volume against what
 * the opened bottles hold, minus totals already used in this pass. When the volume is short, it
 * prompts the user to open a new bottle and retries. The thin wrappers send the volume calculation
 * and validation to VolumeCalculator and StrongAlcoholValidation, passing the plugin logger where
 * the callee takes one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.StrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.OpenForBottling;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.Data.Orders;
using IOrderProductItem = Brarovo.Front.Api.Data.Orders.IOrderProductItem;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
	public partial class OrdersTracker : IDisposable
	{
		#region Strong Alcohol

		/// <summary>
		/// productsUsedVolumes accumulates used volume per (raw product id, cocktail flag) across
		/// calls and is updated here. openForBottlingProducts may be replaced by a freshly loaded
		/// list, and the caller sees the new list through the ref.
		/// </summary>
		internal void FillStrongAlcoholVolumeData(IMenuItemProductInfoEntityItem nomenclatureStrongAlcohol, IOrderProductItem orderProductItem, OrderStrongAlcoholInfoJson orderStrongAlcoholExternalData, Guid orderId, ref Dictionary<(Guid, bool), decimal> productsUsedVolumes, IViewManager vm, bool useVolumeIntoCocktails, ref IList<IOpenForBottlingEntityItem> openForBottlingProducts, ref Dictionary<Guid, decimal> localReturnVolumes)
		{
			deps.Log.Value.Info($"Processing nomenclature strong alcohol -> id: {nomenclatureStrongAlcohol.Id}, menuItemId: {nomenclatureStrongAlcohol.MenuItemId}, rawProductId: {nomenclatureStrongAlcohol.RawProductId}, volume: {nomenclatureStrongAlcohol.Volume},  sizeId: {nomenclatureStrongAlcohol.SizeId}");

			// The order item id is part of the match, so each item finds only its own entry, whatever
			// its recorded amount. SingleOrDefault throws if two entries match.
			var orderExternalAlcohol = orderStrongAlcoholExternalData.Items.SingleOrDefault(x => nomenclatureStrongAlcohol.RawProductId == x.RawProductId && nomenclatureStrongAlcohol.MenuItemId == x.MenuItemId && orderProductItem.Id == x.OrderItemId);

			// The item is already fully recorded when its stored amount equals the current amount
			// and its recorded volumes add up to Volume × Amount. A null volume list never
			// matches, so such an entry is processed again.
			if (orderExternalAlcohol != null &&
				nomenclatureStrongAlcohol.RawProductId == orderExternalAlcohol.RawProductId && nomenclatureStrongAlcohol.MenuItemId == orderExternalAlcohol.MenuItemId && orderProductItem.Amount == orderExternalAlcohol.Amount &&
				nomenclatureStrongAlcohol.Volume * orderProductItem.Amount == orderExternalAlcohol.ExciseEanVolumeData?.Sum(x => x.Volume))
			{
				deps.Log.Value.Info($"No need to process order external data item -> orderItemId: {orderExternalAlcohol.OrderItemId}, menuItemId: {orderExternalAlcohol.MenuItemId}, rawProductId: {orderExternalAlcohol.RawProductId}, {(orderExternalAlcohol.ExciseEanVolumeData != null ? "excise, ean, volume data: " + string.Join(",", orderExternalAlcohol.ExciseEanVolumeData) : "")}, amount: {orderExternalAlcohol.Amount}  sizeId: {orderExternalAlcohol.SizeId}");
				return;
			}

			var bottleVolume = nomenclatureStrongAlcohol.Volume * orderProductItem.Amount;
			// Zero when the item has no entry yet, so a new item counts as a change from nothing.
			var oldOrderAmount = orderExternalAlcohol?.Amount ?? 0m;

			deps.Log.Value.Info($"Required volume according volume * amount: {bottleVolume}, order external data item amount: {oldOrderAmount}");
			// On an amount change the stored entry takes the new amount, so the next call can find
			// it complete.
			if ( orderProductItem.Amount != oldOrderAmount )
			{
				bottleVolume = nomenclatureStrongAlcohol.Volume * ( orderProductItem.Amount - oldOrderAmount );
				if( orderExternalAlcohol != null)
				{
					deps.Log.Value.Info($"Setting order external item amount: {orderExternalAlcohol.Amount} to: {orderProductItem.Amount}");
                    orderExternalAlcohol.Amount = orderProductItem.Amount;
                }
			}

            // Only the part not yet covered by recorded volumes is needed. For example, Volume
            // 0.05 and Amount 3 with 0.10 already recorded leaves 0.05.
            var remainingVol = nomenclatureStrongAlcohol.Volume * orderProductItem.Amount - (orderExternalAlcohol?.ExciseEanVolumeData?.Sum(x => x.Volume) ?? 0);
            // Truncates to three decimal places, e.g. 0.0509 becomes 0.050. Tiny leftovers below
            // 0.001 therefore count as zero.
            bottleVolume = Math.Truncate(1000 * remainingVol)/1000;

            // Nothing remains to record, so no bottles are blocked and no prompt is shown.
            if (bottleVolume == decimal.Zero)
            {
                return;
            }

            // For an item missing from localReturnVolumes this yields the default pair, with an
            // empty Guid and a value of 0.
            var localReturnVolume = localReturnVolumes.FirstOrDefault(x => x.Key == orderProductItem.Id);
            var availableVolume = GetAvailableVolume(nomenclatureStrongAlcohol, openForBottlingProducts, useVolumeIntoCocktails);
            // Only totals for this product and the same usage kind (cocktail or not) count. This copy is passed on,
            // and any changes are written back below.
            var usedVolumes = productsUsedVolumes.Where(x => x.Key.Item1 == nomenclatureStrongAlcohol.RawProductId && x.Key.Item2 == useVolumeIntoCocktails).ToDictionary(x => x.Key, x => x.Value);
            var usedVolume = usedVolumes.Sum(x => x.Value);
            // The local return volume is added only for cocktail use. For example, available 0.70,
            // needed 0.05 and used 0.20 give 0.45, which is enough.
            var volume = availableVolume - bottleVolume - usedVolume + (useVolumeIntoCocktails ? localReturnVolume.Value : decimal.Zero);
            deps.Log.Value.Info($"Available volume (Volume - VolumeInClosedOrder - CocktailsVolume): {volume}");

            if (volume >= 0)
            {
                // Picks the opened bottles that supply the needed volume, given the totals already
                // used by this product.
                var blockedVolumes = GetBlockedStrongAlcoholVolumes(nomenclatureStrongAlcohol.RawProductId, bottleVolume, usedVolumes, openForBottlingProducts, useVolumeIntoCocktails, localReturnVolume);
                // Each entry of the filtered copy is written back, and keys absent from the shared
                // totals are added.
                foreach (var update in usedVolumes)
                {
                    if (productsUsedVolumes.ContainsKey(update.Key)) productsUsedVolumes[update.Key] = update.Value;
                    else productsUsedVolumes.Add(update.Key, update.Value);
                }

                // Only the second to fourth tuple parts are stored, tagged with the cocktail flag.
                // A new item gets a fresh entry, while an existing one has the bottles appended.
                // Nothing is appended when its volume list is null.
                if (orderExternalAlcohol == null) SetOrderItemStrongAlcoholInfoJson(blockedVolumes.Select(x => new ExciseEanVolume(x.Item2, x.Item3, x.Item4, useVolumeIntoCocktails)).ToList(), nomenclatureStrongAlcohol, orderProductItem, orderStrongAlcoholExternalData);
                else orderExternalAlcohol.ExciseEanVolumeData?.AddRange(blockedVolumes.Select(x => new ExciseEanVolume(x.Item2, x.Item3, x.Item4, useVolumeIntoCocktails)));
                return;
            }

            // Once the opened bottles cover the volume, it is blocked and processing ends.
            // Otherwise the prompt repeats.
            while (volume < 0)
			{
				// With no view to prompt in, the shortfall is reported as an error and processing
				// is cancelled. This message leaves out the already used volume, unlike the popup.
				if (vm == null)
				{
					var notEnough = string.Format(UIResources.NotEnoughVolume, Math.Abs(GetAvailableVolume(nomenclatureStrongAlcohol, openForBottlingProducts, useVolumeIntoCocktails) - bottleVolume), orderProductItem.Product.Name);

					deps.PluginOperations.Value.AddErrorMessage(notEnough, UIResources.NotificationStrongAlcoholPluginName);

					throw new OperationCanceledException(notEnough);
				}

				// The popup shows the shortfall as the available volume minus the used plus needed
				// volume, as an absolute value. OK asks the user to open a new bottle, and Cancel
				// aborts.
				if (vm.ShowOkCancelPopup(UIResources.Message,
					string.Format(UIResources.PopNewExciseStamp,
						Math.Abs(GetAvailableVolume(nomenclatureStrongAlcohol, openForBottlingProducts, useVolumeIntoCocktails) - (usedVolume + bottleVolume)),
						orderProductItem.Product.Name)))
				{
					// The loop condition is not recomputed inside the loop. Each pass therefore
					// ends in a return, a thrown exception, or another prompt after the bottle
					// list is reloaded.
					if (IsPopNewExciseStamp(vm, nomenclatureStrongAlcohol, bottleVolume, usedVolume, useVolumeIntoCocktails, orderId))
					{
						// Reloads the bottles from the database so the one just opened is included
						// before blocking.
						openForBottlingProducts = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts();
                        var volumes = GetBlockedStrongAlcoholVolumes(nomenclatureStrongAlcohol.RawProductId, bottleVolume, usedVolumes, openForBottlingProducts, useVolumeIntoCocktails, localReturnVolume);
                        foreach (var update in usedVolumes)
                        {
                            if (productsUsedVolumes.ContainsKey(update.Key)) productsUsedVolumes[update.Key] = update.Value;
                            else productsUsedVolumes.Add(update.Key, update.Value);
                        }

                        if (orderExternalAlcohol == null) SetOrderItemStrongAlcoholInfoJson(volumes.Select(x=>new ExciseEanVolume(x.Item2, x.Item3, x.Item4, useVolumeIntoCocktails)).ToList(), nomenclatureStrongAlcohol, orderProductItem, orderStrongAlcoholExternalData);
                        else orderExternalAlcohol.ExciseEanVolumeData?.AddRange(volumes.Select(x => new ExciseEanVolume(x.Item2, x.Item3, x.Item4, useVolumeIntoCocktails)));
						return;
					}
					else
						openForBottlingProducts = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts();
				}
				else
				{
					// The print time is only logged. The cancellation follows either way.
					if (orderProductItem.PrintTime != null)
					{
						deps.Log.Value.Info($"Print time for order product: {orderProductItem.Id}, {orderProductItem.Product.Name}, print time: {orderProductItem.PrintTime}");
					}
					throw new OperationCanceledException(UIResources.StrongAlcoholVolumeIsNotEnoughToContinueProcess);
				}
			}
		}

		/// <summary>
		/// Forwards to VolumeCalculator with the plugin logger. Each tuple holds an id, two strings
		/// and a volume, and the caller uses the last three.
		/// </summary>
		internal IList<(Guid, string, string, decimal)> GetBlockedStrongAlcoholVolumes(Guid productId, decimal volume, Dictionary<(Guid, bool), decimal> usedVolumes, IList<IOpenForBottlingEntityItem> openForBottlingProducts, bool isCocktailsVolume, KeyValuePair<Guid, decimal> localReturnVolume)
		{
			return VolumeCalculator.GetBlockedStrongAlcoholVolumes(productId, volume, usedVolumes, openForBottlingProducts, isCocktailsVolume, localReturnVolume, deps.Log.Value);
		}

		/// <summary>
		/// The ref arguments are forwarded, so the caller sees whatever the calculator leaves in
		/// volume and localReturnVolume.
		/// </summary>
		internal List<(Guid, string, string, decimal)> GetBlockedVolumes(IEnumerable<IOpenForBottlingEntityItem> openedForBottlingProducts, Guid productId, ref decimal volume, decimal usedVolume, ref KeyValuePair<Guid, decimal> localReturnVolume, bool isCocktailsVolume)
		{
			return VolumeCalculator.GetBlockedVolumes(openedForBottlingProducts, productId, ref volume, usedVolume, ref localReturnVolume, isCocktailsVolume, deps.Log.Value);
		}

		/// <summary>
		/// Shows the bottle-opening window for this order and cocktail mode. After Show returns, it
		/// checks in the database whether the product now has enough volume for the used total plus
		/// exactVolume.
		/// </summary>
		internal bool IsPopNewExciseStamp([NotNull] IViewManager vm, [NotNull] IMenuItemProductInfoEntityItem nomenclatureStrongAlcohol, decimal exactVolume, decimal usedVolume, bool useVolumeIntoCocktails, Guid orderId)
		{
			var vmOpen = new OpenForBottlingViewModel(useVolumeIntoCocktails, orderId);

			deps.WindowsShower.Value.Show(vmOpen);

			return IsValidDataToAddStrongAlcohol(nomenclatureStrongAlcohol.RawProductId, usedVolume + exactVolume, useVolumeIntoCocktails);
		}

		internal decimal GetAvailableVolume(IMenuItemProductInfoEntityItem nomenclatureStrongAlcohol, IList<IOpenForBottlingEntityItem> openForBottlingProducts, bool isCocktailsVolume)
		{
			return VolumeCalculator.GetAvailableVolume(nomenclatureStrongAlcohol, openForBottlingProducts, isCocktailsVolume);
		}

		/// <summary>
		/// Builds the new entry with the item's current amount and its size id, which is null when
		/// the item has no size.
		/// </summary>
		void SetOrderItemStrongAlcoholInfoJson(List<ExciseEanVolume> exciseEanVolumeData, [NotNull] IMenuItemProductInfoEntityItem nomenclatureStrongAlcohol, [NotNull] IOrderProductItem orderProductItem, [NotNull] OrderStrongAlcoholInfoJson orderStrongAlcoholExternalData)
		{
			orderStrongAlcoholExternalData.Items.Add(new OrderItemStrongAlcoholInfoJson(orderProductItem.Id, nomenclatureStrongAlcohol.RawProductId, nomenclatureStrongAlcohol.MenuItemId,
				exciseEanVolumeData, orderProductItem.Size?.Id, orderProductItem.Amount));
		}

		internal bool IsValidDataToAddStrongAlcohol(Guid productId, decimal volume, bool isCocktailsVolume)
		{
			return StrongAlcoholValidation.IsValidDataToAddStrongAlcohol(productId, volume, isCocktailsVolume, deps.OpenForBottlingDbOperations.Value);
		}

		/// <summary>
		/// Sale is always allowed when time control is off. Otherwise now must fall inside the
		/// configured interval.
		/// </summary>
		internal static bool IsStrongAlcoholSaleAllowed(Core.LocalConfigs.Config config, DateTime now)
		{
			return !config.IsNeedStrongAlcoholSaleByTimeControl || config.IsStrongAlcoholSaleInterval(now);
		}

		internal static List<IOrderProductItem> FindAddedOrChangedProducts(IReadOnlyCollection<IOrderProductItem> currentItems, IReadOnlyCollection<IOrderProductItem> lastState)
		{
			// An item is kept unless a last-state item has the same Id and the same Amount. With
			// last {A:2} and current {A:3, B:1}, both A and B are returned. Items removed since
			// the last state are not reported.
			return currentItems.Where(orderProductItem => lastState.All(orderProductItemLastState => orderProductItemLastState.Id != orderProductItem.Id || orderProductItemLastState.Amount != orderProductItem.Amount)).ToList();
		}

		#endregion Strong Alcohol
	}
}
