using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK
{
    /// <summary>
    /// Данные о пиве разливном в позиции заказа.
    /// </summary>
    internal sealed class OrderItemBeerInfoJsonVersionWithLoadTTK
    {
        /// <summary>
        /// Volume and literPrice default to 0 when callers omit them, so rows built that way read 0
        /// for both. sizeId is null for beer sold without a size.
        /// </summary>
        public OrderItemBeerInfoJsonVersionWithLoadTTK(Guid orderItemId, Guid productId, string commodityMark, decimal amount,
                decimal resultSum, decimal portionVolume, Guid? sizeId, decimal volume=0, decimal literPrice=0)
        {
            OrderItemId = orderItemId;
            ProductId = productId;
            CommodityMark = commodityMark;
            Amount = amount;
            ResultSum = resultSum;
            PortionVolume = portionVolume;
            SizeId= sizeId;
            Volume = volume;
            LiterPrice = literPrice;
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

        /// <summary>
        /// Стоимость заказанного объема продажи пива (без скидок).
        /// </summary>
        public decimal ResultSum { get; set; }

        /// <summary>
        /// Объем стандартной порции.
        /// </summary>
        public decimal PortionVolume { get; set; }

        /// <summary>
        /// Id размера. В старых ревизиях может быть null, т.к. ТКК еще не требовал готовить и продавать пиво с размерами
        /// </summary>
        public Guid? SizeId { get; set; }

        /// <summary>
        /// Объем продажи пива в кружке(в стакане, если продано с размером). В старых ревизиях может быть null.
        /// </summary>
        public decimal Volume { get; set; }

        /// <summary>
        /// Цена за 1 литр(баллон) пива.
        /// </summary>
        public decimal LiterPrice { get; set; }
    }

   
}
