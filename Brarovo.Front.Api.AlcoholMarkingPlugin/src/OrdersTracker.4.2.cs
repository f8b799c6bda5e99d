using Brarovo.Front.Api;
using Brarovo.Front.Api.AlcoholMarkingPlugin;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.GlobalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Runtime;
using Brarovo.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
	public partial class OrdersTracker : IDisposable
	{
		private void DoOrderReturn(Guid orderId, IReadOnlyCollection<IOrderProductItem> itemsWithRemovalTypes)
		{
			try
			{
				log.Value.Info($"Started {nameof(DoOrderReturn)} with order Id {orderId}");

				var config = configService.Value.GetConfig();
				if (!config.IsUseStrongAlcohol)
				{
					log.Value.Info($"Strong alcohol sale is off!");
					return;
				}

				var order = GetReturnOrderObject(orderId) as IOrder;
				if (order == null)
				{
					return;
				}

				IList<IOrderSaleDataEntityItem> orderSaleData = orderSaleDataDbOperations.Value.GetOrderSaleData(order.Id);
				// Sale data may be stored under the id passed in rather than under the resolved
				// order, so a miss on order.Id is retried with orderId before giving up.
				if (!orderSaleData.Any())
				{ // ДЛЯ РЕФАНДОВ ИИКО ВСЕГДА ИЩЕТ В ПРОШЛОМ ЗАКАЗЕ
					orderSaleData = orderSaleDataDbOperations.Value.GetOrderSaleData(orderId);
					if (!orderSaleData.Any())
					{
						log.Value.Info($"No order sale data found to refund by order: {orderId}!");
						return;
					}
					// try get original order (null if it`s removed)
					order = PluginContext.Operations.TryGetOrderById(orderId);
					if (order == null)
					{
						return;
					}
				}

				ProceedReturn(order, itemsWithRemovalTypes, orderSaleData, config);
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception e)
			{
				log.Value.Error($"Error while {nameof(DoOrderReturn)} [{orderId}] event: {e.ExceptionMessages()}");
				throw new OperationCanceledException(UIResources.ErrorInExecutingStrongAlcoholReturnOperation);
			}
		}
		private void ProceedReturn(
			IOrder order,
			IReadOnlyCollection<IOrderProductItem> itemsWithRemovalTypes,
			IList<IOrderSaleDataEntityItem> orderSaleData,
			Config config)
		{
			// With a null item list no filtering happens and every sale record found for the order
			// is returned.
			if (itemsWithRemovalTypes != null)
			{
				//В данном СОБЫТИИ ИИКО передает все выбранные позиции, в том числе:
				//- сторно выбранных ранее позиций;
				//- и сторнируемые позиции, по которым завершили процесс оплаты
				var orderItems = order.Items.OfType<IOrderProductItem>().Where(x => x.DeletionMethod?.RemovalType?.WriteoffType == WriteoffType.None).ToList();
                if (!orderItems.Any() &&  !itemsWithRemovalTypes.Any()) 
				{ // НИЧЕГО НЕ НЕЙДЕНО К ВОЗВРАТУ ИЗ TAG
					return;
				}

				//ОТФИЛЬТРУЕМ ПРОДУКТ КОТОРЫЙ НЕ БЫЛ УДАЛЕН В ТЕКУЩЕМ ЗАКАЗЕ(ТО ЕСТЬ НЕ ОТМЕНЕН ИЗ ПРОШЛОГО ЗАКАЗА, ИЛИ НЕ ДОБАВЛЯЛСЯ В ПРОШЛЫЙ ЗАКАЗ)
				if (orderItems.Any())
				{ // ПРОВЕРИМ СРАВНЕНИЕ ПРИ ПРОСТОМ ВОЗВРАТЕ
					orderSaleData = orderSaleData
							.Where(y => orderItems.Any(z => z.Product.Id == y.MenuItemId))
							.ToList();
				}
				else if (itemsWithRemovalTypes.Any())
				{ 		// ПРОВЕРИМ СРАВНЕНИЕ ПРИ ПОШТУЧНОМ ВОЗВРАТЕ
					orderSaleData = orderSaleData
							.Where(y => itemsWithRemovalTypes.Any(z => z.Product.Id == y.MenuItemId))
							.ToList();
				}
			}
			ReturnClosedOrderVolumes(orderSaleData, order.Id, order.Number);
			// Cocktail volumes are returned only after the closed order's volumes, and only when
			// cocktails are tracked by tech card.
			if (config.IsCocktailsByTechCard)
			{
				ReturnCocktailVolumes(orderSaleData, order.Id);
			}
			else
			{
				log.Value.Info($"Cocktails by tech card is off!");
			}
		}
    }
}
