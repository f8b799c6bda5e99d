/*
 * Supports alcohol-marking order tracking in four ways. It picks the order items treated as strong
 * alcohol. It checks whether stored packed-beer or common-mark external data no longer matches the
 * order's items. It asks the cashier for a GTIN, tap or pour amount through view-manager popups.
 * It applies amount changes, deletions and external data to the current order in one edit session.
 * The edit helpers run inside TryEditCurrentOrder and submit only when the session has changes,
 * and a retry wrapper reruns an action after EntityModifiedException. The input dialogs return
 * null once the user confirms cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Editors;
using Brarovo.Front.Api.Editors.Stubs;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.UI;
using static Brarovo.Front.Api.AlcoholMarkingPlugin.Localization.UIResources;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
	public partial class OrdersTracker : IDisposable
	{
		private IEnumerable<IOrderProductItem> GetStrongAlcoholProductItems(IOrder order,
			IReadOnlyCollection<IMenuItemProductInfoEntityItem> products)
		{
			// The config is read once per call; when cocktails-by-tech-card is off, only
			// strong-alcohol nomenclature qualifies and cocktail liquor is ignored.
			var isCocktailLiquorByTechCard = this.configService.Value.GetConfig().IsCocktailsByTechCard;
			// The query is deferred, so order items and deleted flags are read only when the
			// caller enumerates the result.
			return from opi in order.Items.OfType<IOrderProductItem>()
				where !opi.Deleted &&
				      (this.IsNomenclatureStrongAlcohol(opi, products) ||
				       (isCocktailLiquorByTechCard && this.IsNomenclatureCocktailLiquor(opi, products)))
				select opi;
		}

		private bool IsNeedFillPackedBeerExternalData(IOrder order, IReadOnlyCollection<IMenuItemProductInfoEntityItem> products)
		{
			var packedBeerExternalData = order.ReadOrderExternalData<OrderCommonMarkInfoJson>(null, "PackedBeerAlcoholMarkingPlugin");
			// Any packed-beer item with no stored entry for its ProductId means the data must be
			// refilled; two stored entries with the same ProductId make SingleOrDefault throw.
			foreach (var orderProductItem in order.Items.OfType<IOrderProductItem>().Where(x => this.GetNomenclaturePackedBeerOrDefault(x.Product, x.Size?.Id, products) != null))
				if (packedBeerExternalData.Items.SingleOrDefault(i => i.ProductId == orderProductItem.ProductId) == null)
					return true;
			// The reverse check: a stored entry whose product is no longer among the order's
			// product items also forces a refill.
			return packedBeerExternalData.Items.Any(externalDataItem =>
				order.Items.OfType<IOrderProductItem>()
					.All(orderProductItem => orderProductItem.ProductId != externalDataItem.ProductId));
		}

		private bool IsNeedFillCommonMarkExternalData(IOrder order)
		{
			var commonMarkInfo = order.ReadOrderExternalData<OrderCommonMarkInfoJson>(null, "CommonMarkAlcoholMarkingPlugin");

			foreach (var orderProductItem in order.Items.OfType<IOrderProductItem>())
			{
				// An item needs a mark when it is not deleted, has an economic-activity
				// nomenclature code, and that code's IsMarked is false.
				var isProductItemMustBeMarked = !orderProductItem.Deleted
					&& orderProductItem.Product.OuterEconomicActivityNomenclatureCode != null
					&& !orderProductItem.Product.OuterEconomicActivityNomenclatureCode.IsMarked;

				if (isProductItemMustBeMarked && commonMarkInfo.Items.SingleOrDefault(i => i.ProductId == orderProductItem.Product.Id) == null)
					return true;

				// Modifiers are checked even when their parent item is deleted; only the
				// modifier's own Deleted flag is tested.
				foreach (var modifier in orderProductItem.AssignedModifiers)
				{
					var isProductMustBeMarked = !modifier.Deleted
						&& modifier.Product.OuterEconomicActivityNomenclatureCode != null
			            && !modifier.Product.OuterEconomicActivityNomenclatureCode.IsMarked;

					if (isProductMustBeMarked && commonMarkInfo.Items.SingleOrDefault(i => i.ProductId == modifier.Product.Id) == null)
						return true;
				}
			}
			
			// A stored entry is stale when no non-deleted item has its product and no item carries
			// a non-deleted modifier with it; one stale entry is enough to return true.
			return commonMarkInfo.Items.Any(externalDataItem =>
					!order.Items.OfType<IOrderProductItem>()
						.Any(orderProductItem => (!orderProductItem.Deleted && orderProductItem.Product.Id == externalDataItem.ProductId)
						|| orderProductItem.AssignedModifiers.Any(orderModifierItem => !orderModifierItem.Deleted && orderModifierItem.Product.Id == externalDataItem.ProductId)));
		}

		/// <summary>
		/// Reruns the action after EntityModifiedException, sleeping 300 ms between tries. The
		/// counter starts at 0 and the check is true on the sixth failure, so the action runs at
		/// most six times before the exception is rethrown. Other exceptions propagate at once.
		/// </summary>
		private void ExecuteActionSeveralTimesWhileEntityModifiedException(Action updateAction)
		{
			const int numberAttempts = 5;
			var attempt = 0;

			var isExecuted = false;
			do
			{
				try
				{
					updateAction();
					isExecuted = true;
				}
				catch (EntityModifiedException)
				{
					if (attempt++ == numberAttempts)
						throw;
					Thread.Sleep(300);
				}
			} while (!isExecuted);
		}

		/// <summary>
		/// Runs the edit against the current order, passing the operation service and order that
		/// TryEditCurrentOrder supplies.
		/// </summary>
		private static void UpdateOrderExternalDataAmountAndDeletedItems<T>(bool isNeedUpdateExternalData,
			T orderBeerExternalData,
			IReadOnlyCollection<(decimal amount, Guid orderItemId)> changedAmountAndOrderItems,
			IReadOnlyCollection<Guid> deletedOrderItemsId,
			IReadOnlyCollection<(Guid orderItemsId, Guid modifierId)> deletedOrderItemsModifiersId,
			string externalDataKey = null) where T : class, new() =>
		PluginContext.Operations.TryEditCurrentOrder(x => UpdateOrderExternalDataAmountAndDeletedItemsInOperationService(x.operationService,
			x.order,
			isNeedUpdateExternalData,
			orderBeerExternalData,
			changedAmountAndOrderItems,
			deletedOrderItemsId,
			deletedOrderItemsModifiersId,
			externalDataKey));

		private static void UpdateOrderExternalDataAmountAndDeletedItemsInOperationService<T>(IOperationService operationService,
			IOrder order,
			bool isNeedUpdateExternalData,
			T orderBeerExternalData,
			IReadOnlyCollection<(decimal amount, Guid orderItemId)> changedAmountAndOrderItems,
			IReadOnlyCollection<Guid> deletedOrderItemsId,
			IReadOnlyCollection<(Guid orderItemsId, Guid modifierId)> deletedOrderItemsModifiersId,
			string externalDataKey = null) where T : class, new()
		{
			// All changes share one session and are applied in this order: amount changes, item
			// deletions, modifier deletions, then external data. Single throws if an id is missing
			// or appears twice.
			var editSession = operationService.CreateEditSession();
			foreach (var (amount, id) in changedAmountAndOrderItems)
				editSession.ChangeOrderCookingItemAmount(amount,
					(IOrderCookingItemStub) (IOrderProductItem) order.Items.Single(item => item.Id == id),
					order);
			foreach (var deletedOrderItemId in deletedOrderItemsId)
				editSession.DeleteOrderItem(order,
					(IOrderProductItem) order.Items.Single(item => item.Id == deletedOrderItemId));
			foreach (var (deletedOrderItemId, deletedOrderItemModifier) in deletedOrderItemsModifiersId)
				editSession.DeleteOrderModifierItem(order,
					(IOrderProductItem) order.Items.Single(item => item.Id == deletedOrderItemId),
					((IOrderProductItem) order.Items.Single(item => item.Id == deletedOrderItemId))
					.AssignedModifiers.Single(item => item.Id == deletedOrderItemModifier));
			if (isNeedUpdateExternalData)
				order.AddOrderExternalData(orderBeerExternalData, editSession, externalDataKey);
			// Submitting only when there are changes leaves the order untouched when every list is
			// empty and no data update is requested.
			if (editSession.HasChanges)
				operationService.SubmitChanges(editSession, operationService.GetCredentials());
		}

		private string InputGtin(IViewManager vm, IList<string> gtins, string orderProductItemName,
			decimal orderProductItemAmount, bool silentCancellation)
		{
			// With no known GTIN the cashier types or scans one; a single GTIN is returned without
			// a prompt; several are offered in a chooser.
			switch (gtins.Count)
			{
				case 0:
					while (true)
					{
						var inputResult = vm.ShowExtendedKeyboardDialog(String.Format(InputOrScanGtin, orderProductItemName), "",
							screenPriority: int.MaxValue, allowOtsChangeStatus: false);
						// A null result means the dialog was dismissed. With silent cancellation
						// null is returned at once; otherwise OK on the warning cancels, and
						// Cancel shows the keyboard again.
						if (inputResult == null)
						{
							if (silentCancellation)
								return null;
							if (vm.ShowOkCancelPopup(Warning, string.Format(CancelAddOrderProducItemWithAmountFormat, orderProductItemName, orderProductItemAmount)))
								return null;
							continue;
						}

						// Any other result type throws.
						var input = inputResult switch
						{
							StringInputDialogResult stringInputDialogResult => stringInputDialogResult.Result,
							BarcodeInputDialogResult barcodeInputDialogResult => barcodeInputDialogResult.Barcode,
							_ => throw new ArgumentOutOfRangeException()
						};

						// Input containing the GS1 group separator is treated as a full mark. A
						// leading separator is stripped before CheckMarkPrefix extracts the GTIN,
						// and a failure shows an error and loops.
						if (input.Contains('\u001D'))
						{
							if (input.FirstOrDefault() == 0x1D)
								input = input.Substring(1);
							if (this.barcodeHelper.Value.CheckMarkPrefix(input, out var gtin))
								return gtin;
							vm.ShowErrorPopup(String.Format(BarcodeHelperGetGTINErrorTryAgainFormat, input));
						}
						else
						{
							// Per the error text 13 or 14 characters are expected; only a result
							// of exactly 14 characters is returned, anything else shows an error
							// and loops.
							input = this.barcodeHelper.Value.AddLeadingZeroToGtinIfNeed(input);
							if (input.Length == 14)
								return input;
							vm.ShowErrorPopup(String.Format(InputCodeHasToContain13or14SymbolsTryAgainFormat, input));
						}
					}
				case 1:
					return gtins.First();
				default:
					// A null choice either returns null silently or asks for confirmation; the
					// chooser reappears while the user refuses to cancel.
					do
					{
						var gtin = vm.ShowChooserPopup(String.Format(ChooseGtinFormat, orderProductItemName), gtins, i => i,
							gtins.First(), ButtonWidth.Big);
						if (gtin != null)
							return gtin;
						if (silentCancellation)
							return null;
					} while (!vm.ShowOkCancelPopup(Warning, String.Format(CancelAddOrderProducItemWithAmountFormat,orderProductItemName, orderProductItemAmount)));
					return null;
			}
		}

		/// <summary>
		/// Returns the first code across all units flagged RequiredIdentification but not
		/// SoldSeparately, or null if Codes is null or nothing matches.
		/// </summary>
		private string GetGtin(IOrderProductItem productItem)
		{
			return productItem.Codes?
				.SelectMany(unit => unit)
				.Where(code => code.Flags.HasFlag(IdentifierCodeFlags.RequiredIdentification) &&
							   !code.Flags.HasFlag(IdentifierCodeFlags.SoldSeparately))
				.Select(code => code.Code.Value)
				.FirstOrDefault();
		}

		/// <summary>
		/// Same selection rule as for product items, applied to a modifier's codes.
		/// </summary>
		private string GetGtin(IOrderModifierItem modifierItem)
		{
			return modifierItem.Codes?
				.SelectMany(unit => unit)
				.Where(code => code.Flags.HasFlag(IdentifierCodeFlags.RequiredIdentification) &&
							   !code.Flags.HasFlag(IdentifierCodeFlags.SoldSeparately))
				.Select(code => code.Code.Value)
				.FirstOrDefault();
		}

		private ITapKegEntityItem InputTap(IViewManager vm, IList<ITapKegEntityItem> taps, string orderProductItemName,
			decimal orderProductItemAmount)
		{
			switch (taps.Count)
			{
				// No tap for the product shows an error and returns null, so the caller cannot
				// continue without a tap.
				case 0:
					vm.ShowErrorPopup(String.Format(TapForProductNotFoundErrorFormat, orderProductItemName));
					return null;
				case 1:
					return taps.First();
				default:
					return GetTapEntityItem();
			}

			ITapKegEntityItem GetTapEntityItem()
			{
				ITapKegEntityItem selectedTap;
				// Repeats the chooser until a tap is picked or the user confirms cancelling the
				// item, in which case null is returned.
				while (true)
				{
					selectedTap = vm.ShowChooserPopup(String.Format(SelectTapFormat, orderProductItemName), taps,
						i => i.Name, taps.First(), ButtonWidth.Big);
					if (selectedTap == null)
					{
						if (vm.ShowOkCancelPopup(Warning, String.Format(CancelAddOrderProductItemFormat,
							orderProductItemName, orderProductItemAmount)))
							return null;
						continue;
					}

					break;
				}

				return selectedTap;
			}
		}

		private IAmountEntityItem InputAmount(IViewManager vm, IReadOnlyCollection<IAmountEntityItem> amounts,
			string orderProductItemName, decimal orderProductItemAmount)
		{
			switch (amounts.Count)
			{
				// No configured amounts is an error that returns null; a single amount is used
				// without asking.
				case 0:
					vm.ShowErrorPopup(AmountsNotConfiguredError);
					return null;
				case 1:
					return amounts.Single();
				default:
					return GetDefaultAmountEntityItem();
			}


			IAmountEntityItem GetDefaultAmountEntityItem()
			{
				// The order item's own amount is offered first as a default entry, followed by the
				// configured amounts.
				var amountEntityItems = new List<IAmountEntityItem>
				{
					AlcoholMarkingPluginStorageHelper.CreateDefaultAmountEntityItem(orderProductItemAmount)
				};
				amountEntityItems.AddRange(amounts);
				IAmountEntityItem selectedAmount;
				while (true)
				{
					// An entry whose Id is Guid.Empty gets the submit label; others show three
					// decimals, e.g. 0.5 as "0.500". The preselected entry is the first configured
					// amount, not the default one.
					selectedAmount = vm.ShowChooserPopup(String.Format(SelectAmountFormat, orderProductItemName),
						amountEntityItems, i => i.Id == Guid.Empty ? String.Format(SubmitSelectedAmountFormat, i.Value) : i.Value.ToString("F3"), amounts.First(), ButtonWidth.Big);
					if (selectedAmount == null)
					{
						if (vm.ShowOkCancelPopup(Warning, String.Format(CancelAddOrderProductItemFormat,
							orderProductItemName, orderProductItemAmount)))
							return null;
						continue;
					}

					break;
				}

				return selectedAmount;
			}
		}

		/// <summary>
		/// Only orders in New or Bill status qualify, and only when the order has no type or its
		/// service type is dine-in.
		/// </summary>
		private bool CanUpdateOrderStrongAlcohol(IOrder order) =>
			order.Status switch
			{
				OrderStatus.New => true,
				OrderStatus.Bill => true,
				_ => false
			}
			&& (order.OrderType == null || (order.OrderType.OrderServiceType == Brarovo.Front.Api.Data.Organization.OrderServiceTypes.DineIn));
	}
}
