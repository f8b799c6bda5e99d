using System;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    internal static class OrderReturnProcessor
    {
        /// <summary>
        /// Returns a past order as soon as one is found, else the current order, the order it
        /// reverses, or null.
        /// </summary>
        internal static object GetReturnOrderObject(Guid orderId, IPluginOperations pluginOperations, IOrderSaleDataDbOperations orderSaleDataDb, ILogAlcoholMarkingPlugin log)
        {
            //Get order to return (current or stored)
            var returnOrder = pluginOperations.TryGetOrderById(orderId);

            if (returnOrder == null)
            {
                var pastOrder = pluginOperations.GetPastOrder(orderId);
                if (pastOrder != null)
                {
                    log.Info($"Retrieved past order by id {orderId}");
                    return pastOrder;
                }
            }

            //Плагин не знает об этом заказе, и не может проверить в каком он состоянии. Бывает так, что заказы по симпроданным товарам либо не создавались, либо были удалены. В таком случае проверка не требуется
            if ((returnOrder == null || returnOrder.Status != OrderStatus.Closed) && returnOrder?.StornedOrderId == null)
            {
                return orderSaleDataDb.GetOrderSaleData(orderId).Any() ? returnOrder : null;
            }

            //Проверяем не был ли сторнирован или переоткрыт заказ
            if (returnOrder != null && returnOrder.Status == OrderStatus.Closed && returnOrder.StornedOrderId == null)
            {
                return orderSaleDataDb.GetOrderSaleData(orderId).Any() ? returnOrder : null;
            }

            // Reached only for an order reversing another; it is swapped for that order only when
            // the reversed order has sale data.
            if (returnOrder.StornedOrderId != null && orderSaleDataDb.GetOrderSaleData(returnOrder.StornedOrderId.Value).Any())
            {
                returnOrder = pluginOperations.TryGetOrderById(returnOrder.StornedOrderId.Value);
            }

            if (returnOrder == null)
            {
                // Reached when the reversed order cannot be loaded by id.
                throw new OperationCanceledException(UIResources.CouldNotGetReturnOrder);
            }

            return returnOrder;
        }
        
        internal static void GetOrderSaleData(Guid orderId, IPluginOperations pluginOperations, IOrderSaleDataDbOperations orderSaleDataDb, ILogAlcoholMarkingPlugin log)
        {
            var pastOrder = GetReturnOrderObject(orderId, pluginOperations, orderSaleDataDb, log) as IOrder;
            // A different id means the lookup moved to the reversed order, whose sale data is read
            // instead.
            if (pastOrder != null && pastOrder.Id != orderId)
            {
                orderSaleDataDb.GetOrderSaleData(pastOrder.Id);
                return;
            }

            //Получаем информацию об отправке в ЧЗ по этому заказу
            orderSaleDataDb.GetOrderSaleData(orderId);
        }
    }
}
