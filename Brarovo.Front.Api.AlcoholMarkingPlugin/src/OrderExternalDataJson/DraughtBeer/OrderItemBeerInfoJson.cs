using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeer
{
    /// <summary>
    /// Данные о пиве разливном в позиции заказа.
    /// </summary>
    internal sealed class OrderItemBeerInfoJson
    {
        /// <summary>
        /// The commodity mark is stored as given, with no check for null or empty.
        /// </summary>
        public OrderItemBeerInfoJson(Guid orderItemId, Guid productId, string commodityMark, decimal amount)
        {
            OrderItemId = orderItemId;
            ProductId = productId;
            CommodityMark = commodityMark;
            Amount = amount;
        }

        /// <summary>
        /// Уникальный идентификатор позиции заказа.
        /// </summary>
        public Guid OrderItemId { get; }

        /// <summary>
        /// Уникальный идентификатор блюда.
        /// </summary>
        public Guid ProductId { get; }

        /// <summary>
        /// Товарная марка пива.
        /// </summary>
        public string CommodityMark { get; }

        /// <summary>
        /// Объём продажи пива.
        /// </summary>
        public decimal Amount { get; set; }
    }
}
