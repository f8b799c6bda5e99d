/*
 * Reserves strong-alcohol volume from opened bottles for one order item and records which
 * excise-stamped bottles supply it in the order's strong-alcohol external data.
 * FillStrongAlcoholVolumeData works out how much volume is still unrecorded and checks it against
 * GetAvailableVolume. GetBlockedStrongAlcoholVolumes then splits that volume across bottles, using
 * GetBlockedVolumes for each pass. Across calls, productsUsedVolumes carries the volume already
 * blocked earlier in the same order, keyed by product and cocktail flag. When the volume falls
 * short, the code either throws or asks the user to open a new bottle, reloads the bottle list and
 * tries again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExportJson.Ctoi;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.Attributes.JetBrains;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.Alcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.StrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utilities;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
	public partial class OrdersTracker : IDisposable
	{
		/// <summary>
		/// Blocks the volume for one menu item inside an order item, mutating the caller's
		/// dictionaries and, when bottles are reloaded, the caller's bottle list through the ref
		/// parameters.
		/// </summary>
		private void FillStrongAlcoholVolumeData(
			IMenuItemProductInfoEntityItem nomenclatureStrongAlcohol,
			IOrderProductItem orderProductItem,
			OrderStrongAlcoholInfoJson orderStrongAlcoholExternalData,
			Guid orderId,
			ref Dictionary<(Guid productId, bool isCocktailsVolume), decimal> productsUsedVolumes,
			[CanBeNull] IViewManager vm,
			bool useVolumeIntoCocktails,
			ref IList<IOpenForBottlingEntityItem> openForBottlingProducts,
			ref Dictionary<Guid, decimal> localReturnVolumes)
		{
			log.Value.Info(
				$"Processing nomenclature strong alcohol -> id: {nomenclatureStrongAlcohol.Id}, menuItemId: {nomenclatureStrongAlcohol.MenuItemId}, rawProductId: {nomenclatureStrongAlcohol.RawProductId}, volume: {nomenclatureStrongAlcohol.Volume},  sizeId: {nomenclatureStrongAlcohol.SizeId}");

			// The match also requires an equal amount, so an entry recorded for a different amount
			// is not found here. SingleOrDefault throws if more than one entry matches.
			var orderStrongAlcoholExternalItem = orderStrongAlcoholExternalData.Items
				.SingleOrDefault(c => orderProductItem.Id == c.OrderItemId
				                      && nomenclatureStrongAlcohol.RawProductId == c.RawProductId
				                      && nomenclatureStrongAlcohol.MenuItemId == c.MenuItemId
				                      && orderProductItem.Amount == c.Amount);

			// An existing entry whose recorded bottle volumes already add up to volume times
			// amount needs no work. If that list is null, the lifted comparison is false and
			// processing continues.
			if (orderStrongAlcoholExternalItem != null &&
			    nomenclatureStrongAlcohol.RawProductId == orderStrongAlcoholExternalItem.RawProductId &&
			    nomenclatureStrongAlcohol.MenuItemId == orderStrongAlcoholExternalItem.MenuItemId &&
			    orderProductItem.Amount == orderStrongAlcoholExternalItem.Amount &&
			    (nomenclatureStrongAlcohol.Volume * orderProductItem.Amount) == orderStrongAlcoholExternalItem.ExciseEanVolumeData?.Sum(c => c.Volume))
			{
				// Nothing a need to do
				log.Value.Info(
					$"No need to process order external data item -> orderItemId: {orderStrongAlcoholExternalItem.OrderItemId}, menuItemId: {orderStrongAlcoholExternalItem.MenuItemId}, rawProductId: {orderStrongAlcoholExternalItem.RawProductId}, {(orderStrongAlcoholExternalItem.ExciseEanVolumeData != null ? "excise, ean, volume data: " + string.Join(",", orderStrongAlcoholExternalItem.ExciseEanVolumeData ): "")}, amount: {orderStrongAlcoholExternalItem.Amount}  sizeId: {orderStrongAlcoholExternalItem.SizeId}");

				return;
			}

			var exactVolume = nomenclatureStrongAlcohol.Volume * orderProductItem.Amount;
			// This holds the entry's amount, a count rather than a volume; it is 0 when no entry
			// exists.
			var usedVolume = orderStrongAlcoholExternalItem?.Amount ?? 0;
			log.Value.Info($"Required volume according volume * amount: {exactVolume}, order external data item amount: {usedVolume}");

			var isModifiedOrder = orderProductItem.Amount != usedVolume;
			if (isModifiedOrder)
			{
				// With no entry, usedVolume is 0, so Volume 0.05 and Amount 3 give 0.15.
				exactVolume =
					nomenclatureStrongAlcohol.Volume * (orderProductItem.Amount - usedVolume);


				if (orderStrongAlcoholExternalItem != null)
				{
					log.Value.Info(
						$"Setting order external item amount: {orderStrongAlcoholExternalItem.Amount} to: {orderProductItem.Amount}");
					orderStrongAlcoholExternalItem.Amount = orderProductItem.Amount;
				}
			}

			// Subtracts what the entry already covers, leaving only the unrecorded volume to
			// block.
			exactVolume -= orderStrongAlcoholExternalItem?.ExciseEanVolumeData?.Sum(x => x.Volume) ?? 0;
			// Keeps three decimals by truncating, not rounding: 0.12345 becomes 123.45, then 123,
			// then 0.123.
			exactVolume = Math.Truncate(1000 * exactVolume) / 1000;
			if (exactVolume == decimal.Zero)
			{
				return;
			}

			// When the product has no key, FirstOrDefault yields a default pair whose value is 0,
			// so no local return is credited.
			var localReturnVolume = localReturnVolumes.FirstOrDefault(x => x.Key == nomenclatureStrongAlcohol.RawProductId);
			// Check amount
			var availableVolume = GetAvailableVolume(
				nomenclatureStrongAlcohol,
				openForBottlingProducts,
				useVolumeIntoCocktails);

			// Copies this product's cocktail and non-cocktail entries into a new dictionary.
			// GetBlockedStrongAlcoholVolumes updates the copy, and the copy is written back to
			// productsUsedVolumes afterwards.
			var usedVolumeInOrder = productsUsedVolumes
				.Where(x => x.Key.productId == nomenclatureStrongAlcohol.RawProductId)
				.ToDictionary(x => x.Key, x => x.Value);

			var blockedOrderVolume = usedVolumeInOrder.Sum(x => x.Value);

			// Example: available 1.0, needed 0.05, blocked earlier 0.9, no local return gives
			// 0.05, so the volume can be blocked without prompting.
			var availableDiffVolume = availableVolume - exactVolume - blockedOrderVolume +
				(useVolumeIntoCocktails ? localReturnVolume.Value : decimal.Zero);
			
			log.Value.Info($"Available volume (Volume - VolumeInClosedOrder - CocktailsVolume): {availableDiffVolume}");
			if (availableDiffVolume >= decimal.Zero)
			{
				var blockedVolumes = GetBlockedStrongAlcoholVolumes(
					nomenclatureStrongAlcohol.RawProductId,
					exactVolume,
					usedVolumeInOrder,
					openForBottlingProducts,
					useVolumeIntoCocktails,
					localReturnVolume)
					.ToList();

				// Writes the updated totals, including keys newly added by
				// GetBlockedStrongAlcoholVolumes, back so later items in the order see them.
				foreach (var usedVolume1 in usedVolumeInOrder)
				{
					if (productsUsedVolumes.ContainsKey(usedVolume1.Key))
					{
						productsUsedVolumes[usedVolume1.Key] = usedVolume1.Value;
					}
					else
					{
						productsUsedVolumes.Add(usedVolume1.Key, usedVolume1.Value);
					}
				}
				
				// With no matching entry, a new one is created from the blocked bottles. Otherwise
				// they are appended to the existing list, which is skipped if that list is null.
				if (orderStrongAlcoholExternalItem == null)
				{
					SetOrderItemStrongAlcoholInfoJson(
						blockedVolumes.Select(s =>
							new ExciseEanVolume(s.usedCodeId, s.exciseStamp, s.ean, s.volume)).ToList(),
						nomenclatureStrongAlcohol,
						orderProductItem,
						orderStrongAlcoholExternalData);
				}
				else
				{
					orderStrongAlcoholExternalItem.ExciseEanVolumeData?.AddRange(blockedVolumes.Select(s =>
						new ExciseEanVolume(s.usedCodeId, s.exciseStamp, s.ean, s.volume)));
				}

				return;
			}

			// Runs until the running difference is no longer negative; each pass either throws or
			// lets the user try to add a bottle.
			while (availableDiffVolume < decimal.Zero)
			{
				if (vm == null)
				{
					// Without a view manager there is no way to ask the user, so the shortfall is
					// reported as an error message and the operation is cancelled.
					var notEnoughVolume =
						string.Format(UIResources.NotEnoughVolume,
							Math.Abs(GetAvailableVolume(nomenclatureStrongAlcohol, openForBottlingProducts,
								useVolumeIntoCocktails) - exactVolume),
							orderProductItem.Product.Name);
					PluginContext.Operations.AddErrorMessage(notEnoughVolume, UIResources.NotificationStrongAlcoholPluginName);
					throw new OperationCanceledException(notEnoughVolume);
				}

				// The prompt's shortfall also counts volume blocked earlier in the order, unlike
				// the message used without a view manager.
				if (vm.ShowOkCancelPopup(UIResources.Message, string.Format(UIResources.PopNewExciseStamp,
					    Math.Abs(
						    GetAvailableVolume(nomenclatureStrongAlcohol, openForBottlingProducts, useVolumeIntoCocktails) -
						    (blockedOrderVolume + exactVolume)), orderProductItem.Product.Name)))
				{
					// Check amount
					if (IsPopNewExciseStamp(vm, nomenclatureStrongAlcohol, exactVolume, blockedOrderVolume, useVolumeIntoCocktails, orderId))
					{
						// Reloads the bottles so that the one just added takes part in the
						// blocking.
						openForBottlingProducts = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts();
						var diffVolumeBlock = GetBlockedStrongAlcoholVolumes(
							nomenclatureStrongAlcohol.RawProductId,
							exactVolume,
							usedVolumeInOrder,
							openForBottlingProducts,
							useVolumeIntoCocktails,
							localReturnVolume).ToList();

						foreach (var usedVolume1 in usedVolumeInOrder)
						{
							if (productsUsedVolumes.ContainsKey(usedVolume1.Key))
							{
								productsUsedVolumes[usedVolume1.Key] = usedVolume1.Value;
							}
							else
							{
								productsUsedVolumes.Add(usedVolume1.Key, usedVolume1.Value);
							}
						}

						if (orderStrongAlcoholExternalItem == null)
						{
							SetOrderItemStrongAlcoholInfoJson(
								diffVolumeBlock.Select(s =>
									new ExciseEanVolume(s.usedCodeId, s.exciseStamp, s.ean, s.volume)).ToList(),
								nomenclatureStrongAlcohol,
								orderProductItem,
								orderStrongAlcoholExternalData);
						}
						else
						{
							orderStrongAlcoholExternalItem.ExciseEanVolumeData?.AddRange(diffVolumeBlock.Select(s =>
								new ExciseEanVolume(s.usedCodeId, s.exciseStamp, s.ean, s.volume)));
						}

						// Raises the running difference by the volume just blocked so the loop can
						// end.
						availableDiffVolume += exactVolume;
					}
					else
					{
						// The bottle was not accepted; the reloaded list is kept and the user is
						// prompted again.
						openForBottlingProducts = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts();
					}
				}
				else
				{
					if (orderProductItem.PrintTime != null)
					{
						log.Value.Info($"Print time for order product: {orderProductItem.Id}, {orderProductItem.Product.Name}, print time: {orderProductItem.PrintTime}");
					}

					// A declined prompt cancels the whole operation.
					throw new OperationCanceledException(UIResources
						.StrongAlcoholVolumeIsNotEnoughToContinueProcess);
				}
			}
		}

		/// <summary>
		/// Get volumes to block by strong alcohol
		/// </summary>
		[NotNull]
		private IList<(Guid usedCodeId, string exciseStamp, string ean, decimal volume)> GetBlockedStrongAlcoholVolumes(
			Guid productId,
			decimal volume,
			Dictionary<(Guid productId, bool isCocktailsVolume), decimal> usedVolumes,
			IList<IOpenForBottlingEntityItem> openForBottlingProducts,
			bool isCocktailsVolume,
			KeyValuePair<Guid, decimal> localReturnVolume)
		{
			log.Value.Info($"Volume: {volume} for productId: {productId} into opened order");
			var retValues = new List<(Guid usedCodeId, string exciseStamp, string ean, decimal volume)>();
			// The first pass runs only in cocktail mode with a positive local return, and draws
			// against cocktail volume first.
			if (localReturnVolume.Value > decimal.Zero && isCocktailsVolume)
			{
				// Takes the newest bottles first, and only those with positive volume and positive
				// cocktail volume.
				var openedForBottlingProducts = openForBottlingProducts
						.Where(x =>
							x.ProductId == productId &&
							(x.Volume ?? 0) > 0 &&
							(x.CocktailsVolume ?? 0) > 0)
						.OrderByDescending(x => x.OpeningDate);

				// A missing key gives a default pair, so usedVolume.Value is 0.
				var usedVolume = usedVolumes.FirstOrDefault(
					x => x.Key.productId == productId && x.Key.isCocktailsVolume);
				// Volume and the local return are passed by ref, so after this call volume holds
				// what is still unblocked.
				var blockedVolumes = GetBlockedVolumes(
					openedForBottlingProducts,
					productId,
					ref volume,
					usedVolume.Value,
					ref localReturnVolume,
					true);
				var usedBlockedVolume =
					blockedVolumes.Sum(x => x.volume);
				// Adds this pass's blocked total to the cocktail key, creating the key on first
				// use.
				if (usedVolumes.ContainsKey((productId, true)))
				{
					usedVolumes[(productId, true)] += usedBlockedVolume;
				}
				else
				{
					usedVolumes.Add((productId, true), usedBlockedVolume);
				}

				retValues.AddRange(blockedVolumes);
			}

			// Stops once the first pass covered everything.
			if (volume <= decimal.Zero) return retValues;

			{
				// The second pass takes the oldest bottles first, filtered by front or UTM
				// activity depending on mode.
				var openedForBottlingProducts = openForBottlingProducts
					.Where(x =>
						(isCocktailsVolume ? x.IsActiveInFront : x.IsActiveInUtm) &&
						x.ProductId == productId &&
						x.ContainsAvailableVolume())
					.OrderBy(x => x.OpeningDate);

				var usedVolume = usedVolumes.FirstOrDefault(
					x => x.Key.productId == productId && !x.Key.isCocktailsVolume);
				var blockedVolumes = GetBlockedVolumes(openedForBottlingProducts, productId, ref volume,
					usedVolume.Value, ref localReturnVolume, isCocktailsVolume);
				var usedBlockedVolume = blockedVolumes.Sum(x => x.volume);
				if (usedVolumes.ContainsKey((productId, false)))
				{
					usedVolumes[(productId, false)] += usedBlockedVolume;
				}
				else
				{
					usedVolumes.Add((productId, false), usedBlockedVolume);
				}

				retValues.AddRange(blockedVolumes);
			}

			return retValues;
		}

		[NotNull]
		private List<(Guid usedCodeId, string exciseStamp, string ean, decimal volume)> GetBlockedVolumes(
			[NotNull, ItemNotNull] IEnumerable<IOpenForBottlingEntityItem> openedForBottlingProducts,
			Guid productId,
			ref decimal volume,
			decimal usedVolume,
			ref KeyValuePair<Guid, decimal> localReturnVolume,
			bool isCocktailsVolume)
		{
			// Walks the bottles in the given order and takes from each until the requested volume,
			// passed by ref, is used up. Volume already blocked earlier in the order is charged
			// against the first bottles before any new volume is taken.
			var diffVolume = new List<(Guid usedCodeId, string exciseStamp, string ean, decimal volume)>();
			// Fixed at entry, so later drops in the local return end the loop rather than
			// switching mode.
			var isCocktailVolumeMode = isCocktailsVolume && localReturnVolume.Value > decimal.Zero;
			foreach (var op in openedForBottlingProducts)
			{
				// Ends the walk when the local return is used up in cocktail mode, or when nothing
				// remains to block.
				if ((isCocktailVolumeMode && localReturnVolume.Value <= decimal.Zero) || 
					volume == decimal.Zero) break;
				decimal availableVolume;
				if (isCocktailVolumeMode)
				{
					// Get command volume for local return
					availableVolume = (op.CocktailsVolume ?? 0) > localReturnVolume.Value
						? localReturnVolume.Value
						: op.CocktailsVolume ?? 0;
				}
				else
				{
					// Get total volume for other action local return
					availableVolume = op.GetAvailableVolume();
				}

				log.Value.Info(
					$"AvailableVolume = {availableVolume} according -> Volume - VolumeInOpenedOrder - VolumeInClosedOrder - CocktailsVolume: {op.Volume ?? 0} - {op.VolumeInClosedOrder ?? 0} - {op.CocktailsVolume ?? 0}");

				// Volume blocked earlier is charged against bottles in order first, so the same
				// bottle volume is not handed out twice.
				if (usedVolume != decimal.Zero)
				{
					// If the bottle has more than the earlier usage, the bottle keeps the
					// remainder and the usage is settled.
					if (availableVolume - usedVolume > decimal.Zero)
					{
						availableVolume = availableVolume - usedVolume;
						if (isCocktailVolumeMode && localReturnVolume.Value > decimal.Zero)
						{
							var rVal = localReturnVolume.Value - usedVolume;
							localReturnVolume = new KeyValuePair<Guid, decimal>(localReturnVolume.Key, rVal < 0 ? 0 : rVal);
						}

						usedVolume = default;
					}
					else
					{
						// Otherwise the bottle is fully consumed by earlier usage and the rest
						// carries on to the next bottle. Example: 0.3 available against 0.5 used
						// leaves 0.2 used and takes nothing here.
						usedVolume -= availableVolume;
						if (isCocktailVolumeMode && localReturnVolume.Value > decimal.Zero)
						{
							var rVal = localReturnVolume.Value - availableVolume;
							localReturnVolume = new KeyValuePair<Guid, decimal>(localReturnVolume.Key, rVal < 0 ? 0 : rVal);
						}

						availableVolume = default;
					}
				}

				// Skips bottles left with no volume after earlier usage is charged.
				if (availableVolume <= decimal.Zero) continue;
				var availableDiffVolume = availableVolume - volume;
				log.Value.Info(
					$"Volume to block: {availableDiffVolume}. AvailableVolume - volume: {availableVolume} - {volume}");
				// Takes the smaller of bottle and request. Available 0.3 and volume 0.5 give -0.2,
				// so 0.3 is taken and 0.2 remains. Available 0.7 takes all 0.5 and leaves 0.
				if (availableDiffVolume < decimal.Zero)
				{
					availableDiffVolume = volume + availableDiffVolume;
					volume = volume - availableDiffVolume;
				}
				else
				{
					availableDiffVolume = volume;
					volume = default;
				}

				// The local return shrinks by what was taken, clamped at 0.
				if (isCocktailVolumeMode && localReturnVolume.Value > decimal.Zero)
				{
					var rVal = localReturnVolume.Value - availableDiffVolume;
					localReturnVolume = new KeyValuePair<Guid, decimal>(localReturnVolume.Key, rVal < 0 ? 0 : rVal);
				}

				// Each bottle that gives volume yields one entry with its id, excise stamp, EAN
				// and the volume taken.
				diffVolume.Add((op.Id, op.ExciseStamp, op.Ean, availableDiffVolume));
			}

			return diffVolume;
		}

		/// <summary>
		/// Returns true only when a bottle was added and the product then passes
		/// IsValidDataToAddStrongAlcohol for the earlier blocked volume plus the new volume. The
		/// add call runs first in every case.
		/// </summary>
		private bool IsPopNewExciseStamp(
			IViewManager vm,
			IMenuItemProductInfoEntityItem nomenclatureStrongAlcohol,
			decimal exactVolume,
			decimal usedVolume,
			bool useVolumeIntoCocktails,
			Guid orderId)
		{
			var isExciseStampAdded = strongAlcoholOperations.Value.IsAddedProductForBottling(vm,
				nomenclatureStrongAlcohol.RawProductId, nomenclatureStrongAlcohol.RawProductName,
				useVolumeIntoCocktails);
			var isNonActiveProduct = !IsValidDataToAddStrongAlcohol(
				nomenclatureStrongAlcohol.RawProductId,
				usedVolume + exactVolume,
				useVolumeIntoCocktails);
			if (isNonActiveProduct)
			{
				return false;
			}

			return isExciseStampAdded;
		}

		/// <summary>
		/// Get available volume
		/// </summary>
		private decimal GetAvailableVolume(
			IMenuItemProductInfoEntityItem nomenclatureStrongAlcohol,
			IList<IOpenForBottlingEntityItem> openForBottlingProducts,
			bool isCocktailsVolume)
		{
			// Sums the available volume of the product's bottles that are active in front
			// (cocktail mode) or in UTM; the sum is 0 when none match.
			return openForBottlingProducts
				.Where(y =>
					(isCocktailsVolume ? y.IsActiveInFront : y.IsActiveInUtm) &&
					(y.ProductId == nomenclatureStrongAlcohol.RawProductId))
				.Sum(y => y.GetAvailableVolume());
		}
	}
}
