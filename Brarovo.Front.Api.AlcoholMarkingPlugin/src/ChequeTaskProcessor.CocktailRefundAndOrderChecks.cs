/*
 * Keeps strong-alcohol sale records in step with cheques. Before a refund cheque, it reverses
 * cocktail volumes in the order's sale records, adds the sent volumes to per-product local return
 * totals, and blocks the refunded volumes on open-for-bottling bottles. After products are sent,
 * it marks the matching records as refunded or paid and closes their volumes. It can also move an
 * order's sale records to another order, and it rejects strong-alcohol orders on virtual
 * registers. Errors in the refund and closed-volume steps are logged and shown to the user rather
 * than thrown; the virtual-register check throws to cancel.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;

using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Devices;

using ChequeTaskSale = Brarovo.Front.Api.Data.Device.Tasks.ChequeSale;

#endregion

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
	/// <summary>
	/// Decides whether the order contains strong alcohol product which needs to be saved in OrderSaleData and sold to bars via the Utm server.
	/// </summary>
	public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
	{
		private void ProcessCocktailsRefundBeforeCheque(ChequeTask chequeTask, IOrder order)
		{
			try
			{
				deps.Log.Value.Info($"Started {nameof(ProcessCocktailsRefundBeforeCheque)}");
				var orderSaleData = deps.OrderSaleDataOperations.Value.GetOrderSaleData(chequeTask.OrderId);
				// An empty record list also counts as having no cocktails, so the method returns
				// before any other lookup.
				var allOrderSaleDataHasEmptyCocktails = !orderSaleData.Any(x => x.CocktailsVolume > 0);
				if (allOrderSaleDataHasEmptyCocktails)
				{
					return;
				}

				// Each cocktail item pairs a sale record with a flag that the join below uses to
				// choose which volume is being returned.
				var (cocktailProducts, cocktailItems) = BuildRefundProductsFromOrderSaleData(order, chequeTask.Sales, true);

				var productsListIsEmpty = !cocktailProducts.Any();
				var cocktailItemsListIsEmpty = !cocktailItems.Any();

				if (productsListIsEmpty && cocktailItemsListIsEmpty)
				{
					return;
				}

				// An unset operation time (default DateTime) falls back to the local current time
				// for the blocking and status calls.
				var chequeTime = chequeTask.OperationTime == default(DateTime) ? DateTime.Now : chequeTask.OperationTime;

				var currentOrderSaleData = deps.OrderSaleDataOperations.Value.GetOrderSaleData(order.Id);

				// Only records already sent to the server count. For flag true, the item's own
				// volume is returned; otherwise the stored volume minus the item's volume is
				// returned (stored 50, item 20 gives 30). Results are summed per product, so items
				// of 20 and 10 for one product give 30.
				var sentCocktailsVolumes = cocktailItems
				                           .Where(x => x.Item1.IsSentToServer)
				                           .Join(currentOrderSaleData,
				                                 x => x.Item1.Id,
				                                 y => y.Id,
				                                 (x, y) => new ValueTuple<Guid, int>(x.Item1.ProductId, x.Item2 ? x.Item1.CocktailsVolume : y.CocktailsVolume - x.Item1.CocktailsVolume))
				                           .GroupBy(x => x.Item1)
				                           .Select(x => new ValueTuple<Guid, int>(x.Key, x.Sum(y => y.Item2)))
				                           .ToList();

				if (sentCocktailsVolumes.Any())
				{
					var localReturnVolumes = deps.LocalReturnVolumeOperations.Value.GetLocalReturnVolumes()
					                             .Where(x => sentCocktailsVolumes.Any(y => y.Item1 == x.ProductId))
					                             .ToList();

					var itemsForCreateReturnVolume = new List<ILocalReturnVolumeEntityItem>();
					foreach (var sv in sentCocktailsVolumes)
					{
						// Only the first stored entry for a product receives the added volume.
						var item = localReturnVolumes.FirstOrDefault(x => x.ProductId == sv.Item1);
						if (item == null)
						{
							itemsForCreateReturnVolume.Add(new LocalReturnVolumeEntityItem(sv.Item1, sv.Item2));
						}
						else
						{
							// This changes the loaded entity in memory only; the update call below
							// is what stores the new total.
							item.CocktailsVolume += sv.Item2;
						}
					}

					if (itemsForCreateReturnVolume.Any())
					{
						deps.LocalReturnVolumeOperations.Value.AddLocalReturnVolumes(itemsForCreateReturnVolume);
					}

					if (localReturnVolumes.Any())
					{
						// Every loaded entry is written back with its total, including entries
						// whose totals were just increased.
						deps.LocalReturnVolumeOperations.Value.UpdateLocalReturnVolumes(localReturnVolumes.Select(x => new ValueTuple<Guid, int>(x.ProductId, x.CocktailsVolume)).ToArray());
					}
				}

				// All cocktail items are marked as refunded here, not only those already sent to
				// the server.
				SetOrderSaleDataRefund(cocktailItems);

				if (cocktailProducts.Any())
				{
					// Each volume is divided by 1000, and a missing volume becomes 0: a volume of
					// 50 gives 0.05.
					var cocktailsVolumes = cocktailProducts.Select(x => new ValueTuple<string, decimal>(x.ExciseStamp, (decimal)x.Volume.GetValueOrDefault() / 1000)).ToList();
					// The matching bottles are collected before the block call, and this list is
					// what gets reported to the server.
					var openForBottlingEntityItems = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts().Where(x => cocktailsVolumes.Any(y => y.Item1 == x.ExciseStamp)).ToList();
					deps.OpenForBottlingDbOperations.Value.BlockStrongAlcoholCocktailVolumes(cocktailsVolumes, chequeTime);
					deps.StrongAlcoholOperations.Value.SendExciseStatusDataToServer(openForBottlingEntityItems, chequeTime, default(ExciseStatus));
				}
			}
			catch (Exception ex)
			{
				// The exception is not rethrown, so cheque processing continues after the user is
				// notified.
				deps.Log.Value.Error($"Error in {nameof(ProcessCocktailsRefundBeforeCheque)}", ex);
				deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorWhileProcessingDataIntoCocktails, UIResources.NotificationStrongAlcoholPluginName);
			}
		}
		
		/// <summary>
		/// Does nothing when no product was sent. On refund, a record is marked only if some sent
		/// product has a volume and the same excise stamp, menu item and product. Otherwise, the
		/// records are marked as paid with the cheque's date and register. Closed volumes are
		/// processed in both cases. Any error message is appended to the user notice.
		/// </summary>
		internal void SetSentToUtmClosedVolumes(List<StrongAlcoholProduct> successSentProducts, List<(IOrderSaleDataEntityItem, bool)> orderSaleDataRefund, Guid orderId, ChequeTaskData chequeTaskData, bool isRefund)
		{
			try
			{
				if (!successSentProducts.Any())
				{
					return;
				}

				if (isRefund)
				{
					SetOrderSaleDataRefund(orderSaleDataRefund.Where(ord => successSentProducts.Any(ssp => ssp.Volume.HasValue && ssp.ExciseStamp == ord.Item1.ExciseStamp && ssp.MenuItemId == ord.Item1.MenuItemId && ssp.ProductId == ord.Item1.ProductId)).ToList());
				}
				else
				{
					SetOrderSaleDataPayment(successSentProducts, orderId, chequeTaskData.ChequeDateTime, false, chequeTaskData.CashRegisterId, false);
				}
				
				deps.StrongAlcoholOperations.Value.ProcessVolumesIntoClosed(successSentProducts, chequeTaskData, isRefund);
			}
			catch (Exception ex)
			{
				deps.Log.Value.Error(
					"Error while sending strong alcohol products into server, BackOffice", ex);

				deps.PluginOperations.Value.AddErrorMessage(
					UIResources.ErrorWhileSendingClosedOrderVolumeToServer + " " + ex.Message,
					UIResources.NotificationStrongAlcoholPluginName);
			}
		}
		
		/// <summary>
		/// Copies every field except the order, which becomes the target. The new records are added
		/// before the old ones are removed, so a failing add leaves the source records in place.
		/// Exceptions are not caught here.
		/// </summary>
		internal void TransferOrderSaleData(Guid sourceOrderId, Guid targetOrderId)
		{
			var sourceOrderSaleData = deps.OrderSaleDataOperations.Value.GetOrderSaleData(sourceOrderId);
			if (!sourceOrderSaleData.Any())
			{
				return;
			}

			var entities = sourceOrderSaleData
			               .Select(x => new OrderSaleDataEntityItem(x.ProductId, x.MenuItemId, targetOrderId, x.ExciseStamp, x.ChequeDate, x.ClosedVolume, x.CocktailsVolume, x.IsSentToServer, x.CashRegisterId))
			               .Cast<IOrderSaleDataEntityItem>().ToList();

			deps.OrderSaleDataOperations.Value.AddOrderSaleData(entities);
			deps.OrderSaleDataOperations.Value.RemoveOrderSaleData(sourceOrderSaleData.Select(x => x.Id).ToList());

			deps.Log.Value.Info($"Transferred {sourceOrderSaleData.Count} OrderSaleData records from {sourceOrderId} to {targetOrderId}");
		}
		
		internal void EnsureStrongAlcoholOrderNotOnVirtualFiscalRegister(IOrder order, ICashRegisterInfo device, bool isCocktailsByTechCard)
		{
			// The device is checked first, so the product lookups run only for virtual registers.
			if (!device.IsVirtual || !OrderContainsStrongAlcohol(order, isCocktailsByTechCard))
			{
				return;
			}
			deps.Log.Value.Warn($"Order {order.Id} contains strong alcohol and cannot be paid on virtual fiscal register '{device.Name}'.");
			throw new OperationCanceledException(string.Format(UIResources.VirtualFiscalError, device.Name));
		}

		/// <summary>
		/// Only product infos marked in use are considered. Cocktail-liquor infos are included only
		/// when cocktails come from tech cards. Deleted items are ignored, and an item matches if
		/// it is strong alcohol or cocktail liquor for any info.
		/// </summary>
		internal bool OrderContainsStrongAlcohol(IOrder order, bool isCocktailsByTechCard)
		{
			var menuItemProducts = deps.OpenForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos()
			                           .Where(x => x.IsUse).ToList();

			if (isCocktailsByTechCard)
			{
				menuItemProducts.AddRange(deps.OpenForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos().Where(x => x.IsUse));
			}

			return order.Items.OfType<IOrderProductItem>().Where(x => !x.Deleted)
				.Any(item => menuItemProducts.Any(m =>
					item.IsStrongAlcohol(m) || item.IsCocktailLiquor(m)));
		}
		
		internal bool HasNoAllowedChequeTransferTypeSales(IReadOnlyCollection<ChequeTaskSale> sales)
		{
			// A null or empty list returns false, as does any list with at least one allowed
			// transfer type. True means there are sales, but none of them has an allowed type.
			if (sales == null || !sales.Any() || sales.Any(x => x.TransferType.IsAllowedChequeTransferType()))
			{
				return false;
			}

			deps.Log.Value.Info($"No cheque sales with non prepaid types found! Strong alcohol processing skipped.");
			return true;
		}
	}
}
