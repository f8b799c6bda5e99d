/*
 * Reconciles a cheque's strong alcohol products against the sale data records already stored for
 * the order and, for a storned order, for the order it cancels.
 * GetUnprocessedStrongAlcoholProducts removes or shrinks products whose volume those records
 * already cover: piece goods are matched by excise stamp, then weight goods by volume accumulated
 * per menu item and product. GetStrongAlcoholProductsForRefund walks the stored records, sent ones
 * first, and pairs them with the products being returned. SetOrderSaleDataPayment stores new
 * records for a paid cheque and logs them. The isCocktailsVolume flag picks which volume field,
 * cocktails or closed, is read and written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
	public sealed partial class ChequeTaskProcessor  : IChequeTaskProcessor
	{
		/// <summary>
		/// Заполнить коллекцию крепких алкогольных товаров, по которым ещё не были отправлены данные на сервер
		/// и если уже отправлены данные, удалить товар из коллекции
		/// </summary>
		/// <param name="strongAlcoholProducts"></param>
		/// <param name="order"></param>
		/// <param name="isCocktailsVolume"></param>
		internal List<StrongAlcoholProduct> GetUnprocessedStrongAlcoholProducts(List<StrongAlcoholProduct> strongAlcoholProducts,
			IOrder order, bool isCocktailsVolume)
		{
			// Items are removed from this local list as they are used, and matched records have
			// their volume fields changed in place on the returned objects.
			var orderSaleData =
				deps.OrderSaleDataOperations.Value.GetOrderSaleData(order.Id)
				                                  .ToList();
			if (order.StornedOrderId != null)
				orderSaleData.AddRange(
					deps.OrderSaleDataOperations.Value
					    .GetOrderSaleData(order.StornedOrderId.Value));

			// With no stored records nothing was processed yet, so the input list is returned
			// unchanged.
			if (!orderSaleData.Any())
				return strongAlcoholProducts;

			// Only piece goods with a known volume (not null, not -1) are matched by excise stamp.
			// A copy is iterated because the loop removes from strongAlcoholProducts.
			foreach (var filteredStrongAlcoholProduct in 
				strongAlcoholProducts
				.Where(x => 
					x.Volume != null && x.Volume != -1)
				.Where(x => 
					x.IsWeightProduct == false)
				.ToList())
			{
				var orderSaleDataEntityItem =
					orderSaleData.FirstOrDefault(x =>
						filteredStrongAlcoholProduct.ExciseStamp == x.ExciseStamp
						&& filteredStrongAlcoholProduct.MenuItemId ==
						x.MenuItemId);
				if (orderSaleDataEntityItem == null)
					continue;

				var volume = isCocktailsVolume
					? orderSaleDataEntityItem.CocktailsVolume
					: orderSaleDataEntityItem.ClosedVolume;
				// Exact cover: the product and the record are both consumed.
				if (volume == filteredStrongAlcoholProduct.Volume)
				{
					strongAlcoholProducts.Remove(filteredStrongAlcoholProduct);
					orderSaleData.Remove(orderSaleDataEntityItem);

					continue;
				}
				// The record holds more than the product, so the product is fully covered and the
				// record keeps the rest for later matches; for example, record 700 and product 500
				// leave 200 on the record.
				if (volume > filteredStrongAlcoholProduct.Volume)
				{
					if (isCocktailsVolume)
						orderSaleDataEntityItem.CocktailsVolume -= filteredStrongAlcoholProduct.Volume.GetValueOrDefault();
					else
						orderSaleDataEntityItem.ClosedVolume -= filteredStrongAlcoholProduct.Volume.GetValueOrDefault();

					strongAlcoholProducts.Remove(filteredStrongAlcoholProduct);
					continue;
				}

				// Partial cover: a unit price is taken from the current Sum and Volume, the volume
				// is cut and Sum is rescaled at that price. For example, Volume 500, Sum 1000,
				// record 200 gives price 2, Volume 300, Sum 600. The record is then consumed.
				var sum = filteredStrongAlcoholProduct.Sum /
					filteredStrongAlcoholProduct.Volume;

				filteredStrongAlcoholProduct.Volume -= volume;
				filteredStrongAlcoholProduct.Sum = (decimal?)filteredStrongAlcoholProduct.Volume * sum;

				orderSaleData.Remove(orderSaleDataEntityItem);
			}

			// If every record was consumed, no weight good can be covered, so the list is returned
			// as is.
			if (!orderSaleData.Any())
				return strongAlcoholProducts;

			#region уйдем от вес. товара, посчитаем удаленное кол-во и пойдем далее

			// Running total of record volume per (MenuItemId, ProductId) for weight goods. It
			// lives across all products, so volume left over from one product carries to the next
			// product with the same key.
			var strongAlcoholProductVolumeByGoodId = new Dictionary<(Guid, Guid), int>();

			foreach (var strongAlcoholProduct in strongAlcoholProducts.ToList())
			{
				// Only weight records with the product's key are used; a copy is iterated because
				// matched records are removed.
				foreach (var orderSaleDataEntityItem in orderSaleData
					.Where(x => x.IsWeightProduct == true)
					.Where(x => x.MenuItemId == strongAlcoholProduct.MenuItemId && x.ProductId == strongAlcoholProduct.ProductId)
					.ToList())
				{
					var volume = isCocktailsVolume
						? orderSaleDataEntityItem.CocktailsVolume
						: orderSaleDataEntityItem.ClosedVolume;
					if (strongAlcoholProductVolumeByGoodId.ContainsKey((orderSaleDataEntityItem.MenuItemId, orderSaleDataEntityItem.ProductId)))
						strongAlcoholProductVolumeByGoodId[(orderSaleDataEntityItem.MenuItemId, orderSaleDataEntityItem.ProductId)] += volume;
					else
						strongAlcoholProductVolumeByGoodId.Add((orderSaleDataEntityItem.MenuItemId, orderSaleDataEntityItem.ProductId), volume);

					// This single record equals the product: both are consumed, its volume is
					// taken back out of the total, and the loop moves to the next product.
					if (strongAlcoholProduct.Volume == volume)
					{
						orderSaleData.Remove(orderSaleDataEntityItem);
						strongAlcoholProducts.Remove(strongAlcoholProduct);

						strongAlcoholProductVolumeByGoodId[(orderSaleDataEntityItem.MenuItemId, orderSaleDataEntityItem.ProductId)] -= volume;
						break;
					}

					// The total is still below the product volume: the record is consumed and the
					// product shrinks by the whole total at its unit price. For example, product
					// 500 with Sum 1000 and a record of 200 becomes 300 with Sum 600, and the
					// total drops back to 0.
					if (strongAlcoholProduct.Volume > strongAlcoholProductVolumeByGoodId[(orderSaleDataEntityItem.MenuItemId, orderSaleDataEntityItem.ProductId)])
					{
						orderSaleData.Remove(orderSaleDataEntityItem);

						var sum = strongAlcoholProduct.Sum /
							strongAlcoholProduct.Volume;

						strongAlcoholProduct.Volume -= strongAlcoholProductVolumeByGoodId
							[(orderSaleDataEntityItem.MenuItemId, orderSaleDataEntityItem.ProductId)];
						strongAlcoholProduct.Sum = (decimal?)strongAlcoholProduct.Volume * sum;

						strongAlcoholProductVolumeByGoodId[(orderSaleDataEntityItem.MenuItemId, orderSaleDataEntityItem.ProductId)] -= volume;
						continue;
					}

					// Otherwise the total covers the product. The leftover after subtracting the
					// product volume is written onto this record, so it is not counted again, and
					// the product is dropped. For example, a record of 450 against a product of
					// 300 leaves 150 on the record.
					var tempVolume = strongAlcoholProduct.Volume.GetValueOrDefault();
					strongAlcoholProductVolumeByGoodId[(orderSaleDataEntityItem.MenuItemId, orderSaleDataEntityItem.ProductId)] -= tempVolume;

					// если пытаться фискализировать большее кол-во, чем было фискализировано, 
					// то в базе появится преллионовая кучка orderSaleDataEntityItem при одном и том же чеке
					if (isCocktailsVolume)
						orderSaleDataEntityItem.CocktailsVolume = strongAlcoholProductVolumeByGoodId
							[(orderSaleDataEntityItem.MenuItemId, orderSaleDataEntityItem.ProductId)];
					else
						orderSaleDataEntityItem.ClosedVolume = strongAlcoholProductVolumeByGoodId
							[(orderSaleDataEntityItem.MenuItemId, orderSaleDataEntityItem.ProductId)];
					strongAlcoholProductVolumeByGoodId[(orderSaleDataEntityItem.MenuItemId, orderSaleDataEntityItem.ProductId)] = 0;
					strongAlcoholProducts.Remove(strongAlcoholProduct);
					break;
				}
			}
			#endregion

			return strongAlcoholProducts;
		}

		/// <summary>
		/// Получить список крепких алкогольных товаров для возврата.
		/// </summary>
		/// <param name="strongAlcoholProducts"></param>
		/// <param name="order"></param>
		/// <param name="isCocktailsVolume"></param>
		/// <returns>
		/// Item1 -> allStrongAlcoholProducts
		/// Item2 -> allSalingAlcoholProducts
		/// </returns>
		internal (List<StrongAlcoholProduct>, List<(IOrderSaleDataEntityItem, bool)>)
			GetStrongAlcoholProductsForRefund(List<StrongAlcoholProduct>
				strongAlcoholProducts, IOrder order, bool isCocktailsVolume)
		{
			// Item1 collects products to refund with negative volume. Item2 pairs each affected
			// record with true when no product matched it, or false when only its volume was
			// trimmed.
			var allStrongAlcoholProducts = new List<StrongAlcoholProduct>();
			var allSalingAlcoholProducts = new List<(IOrderSaleDataEntityItem, bool)>();

			var orderSaleData =
				deps.OrderSaleDataOperations.Value.GetOrderSaleData(order.Id)
					.ToList();
			if (order.StornedOrderId.HasValue)
				orderSaleData.AddRange(
					deps.OrderSaleDataOperations.Value
						.GetOrderSaleData(order.StornedOrderId.Value));

			// With no product list, every stored record is returned flagged true and no products
			// are returned.
			if (strongAlcoholProducts == null)
				return (new List<StrongAlcoholProduct>(),
					orderSaleData.Select(x => (x, true)).ToList());

			// Excise stamps of opened-for-bottling products that the records refer to, newest
			// opening first.
			var exciseStamps = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
				.Where(y => orderSaleData.Any(z => z.ExciseStamp == y.ExciseStamp))
				.OrderByDescending(y => y.OpeningDate)
				.Select(y => y.ExciseStamp)
				.ToList();
			// Sent records come first, then records by the position of their stamp in that list.
			// Stamps not in the list get int.MaxValue, so those records go last.
			orderSaleData = orderSaleData.OrderByDescending(y => y.IsSentToServer)
				.ThenBy(y =>
				{
					var signatureIndex = exciseStamps.IndexOf(y.ExciseStamp);
					return signatureIndex < 0 ? int.MaxValue : signatureIndex;
				})
				.ToList();

			foreach (var saleData in orderSaleData)
			{
				// Records with zero volume in the chosen field take no part.
				if (isCocktailsVolume ? saleData.CocktailsVolume != 0 : saleData.ClosedVolume != 0)
				{
					var strongAlcoholProduct = strongAlcoholProducts
						.FirstOrDefault(x => x.ProductId == saleData.ProductId
							&& x.MenuItemId == saleData.MenuItemId
							&& x.ExciseStamp == saleData.ExciseStamp);

					// No product with this key and stamp: the whole record is returned. The new
					// product carries the negated cocktails volume if that is positive, else the
					// negated closed volume, whatever isCocktailsVolume says.
					if (strongAlcoholProduct == null)
					{
						allSalingAlcoholProducts.Add((saleData, true));

						allStrongAlcoholProducts.Add(new StrongAlcoholProduct( 
							saleData.ProductId, saleData.MenuItemId, saleData.ExciseStamp, null, 
							volume: saleData.CocktailsVolume > 0 ? -saleData.CocktailsVolume : -saleData.ClosedVolume, 
							0)); 
						continue;
					}

					var volume = isCocktailsVolume ? saleData.CocktailsVolume : saleData.ClosedVolume;
					var saleVolume = strongAlcoholProduct.Volume.GetValueOrDefault();
					// Positive when more was stored than the product now holds; this excess is
					// what gets returned.
					var filteredVolume = volume - saleVolume;
					switch (filteredVolume)
					{
						// For example, stored 700 and product 500: the record is trimmed to 500,
						// and if it was not sent, the product is reused with volume -200. A
						// negative difference matches no case, so that product stays in the input
						// list.
						case var f when f > 0:
							if (isCocktailsVolume)
								saleData.CocktailsVolume = saleVolume;
							else
								saleData.ClosedVolume = saleVolume;
							strongAlcoholProducts.Remove(strongAlcoholProduct);

							if (!saleData.IsSentToServer)
							{
								strongAlcoholProduct.Volume = -filteredVolume;
								allStrongAlcoholProducts.Add(strongAlcoholProduct);
							}

							allSalingAlcoholProducts.Add((saleData, false));
							break;
						// Equal volumes: the product is consumed and the record is left unchanged.
						case 0:
							strongAlcoholProducts.Remove(strongAlcoholProduct);
							break;
					}
				}
			}

			return (allStrongAlcoholProducts, allSalingAlcoholProducts);
		}

		/// <summary>
		/// Сохранение данных о ККТ в случае фиксации оплаты.
		/// </summary>
		/// <param name="strongAlcoholProducts"></param>
		/// <param name="orderId"></param>
		/// <param name="chequeDateTime"></param>
		/// <param name="isCocktailsVolume"></param>
		/// <param name="cashRegisterId"></param>
		internal void SetOrderSaleDataPayment(List<StrongAlcoholProduct> strongAlcoholProducts, 
			Guid orderId, DateTime chequeDateTime, bool isCocktailsVolume, Guid cashRegisterId, bool isSentToServer = false)
		{
			// An empty list stores nothing and logs nothing.
			if (!strongAlcoholProducts.Any())
				return;

			// One record per product. The volume goes into the closed or cocktails field and the
			// other field is 0; a null or non-positive volume is stored as 0.
			var orderSaleDataEntityItems = strongAlcoholProducts.Select(
				x => new OrderSaleDataEntityItem(x.ProductId, x.MenuItemId, orderId,
						x.ExciseStamp, chequeDateTime,
						!isCocktailsVolume && x.Volume != null && x.Volume > 0
							? x.Volume.Value
							: 0,
						isCocktailsVolume && x.Volume != null && x.Volume > 0
							? x.Volume.Value
							: 0,
						isSentToServer,
						cashRegisterId))
				.ToList<IOrderSaleDataEntityItem>();

			deps.OrderSaleDataOperations.Value.AddOrderSaleData(orderSaleDataEntityItems);

			// One line per stored record, joined by new lines and written with a single Info call.
			var strings = orderSaleDataEntityItems.Select(x => string.Format(
				@"Added into db sent sale data, order id: {0}, product id: {1}, menu id: {2}, excise stamp: {3}, cheque date: {4}, closed volume: {5}, cocktails volume: {6}",
				orderId, x.ProductId, x.MenuItemId, x.ExciseStamp,
				chequeDateTime,
				x.ClosedVolume,
				x.CocktailsVolume));
			deps.Log.Value.Info(string.Join(Environment.NewLine, strings));
		}
	}
}
