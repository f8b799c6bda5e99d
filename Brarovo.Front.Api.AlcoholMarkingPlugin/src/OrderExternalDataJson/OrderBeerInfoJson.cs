namespace Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson
{
    /// <summary>
    /// Информация о пивных позициях
    /// </summary>
    internal sealed class OrderBeerInfoJson
    {
        /// <summary>
        /// Информация позиций
        /// </summary>
        public System.Collections.Generic.List<OrderItemBeerInfoJson> Items { get; set; } =
            new System.Collections.Generic.List<OrderItemBeerInfoJson>();
    }

    /// <summary>
    /// Информация о пивных позициях
    /// </summary>
    internal sealed class OrderBeerInfoJsonVersionWithLoadTTK
    {
        /// <summary>
        /// Информация позиций
        /// </summary>
        public System.Collections.Generic.List<OrderItemBeerInfoJsonVersionWithLoadTTK> Items { get; set; } =
            new System.Collections.Generic.List<OrderItemBeerInfoJsonVersionWithLoadTTK>();
    }

    /// <summary>
    /// Информация о пивной позиции
    /// </summary>
    internal sealed class OrderItemBeerInfoJson
    {
        /// <summary>
        /// Builds the per-item record. OrderItemId, ProductId and CommodityMark are read-only
        /// afterwards; only Amount can be changed later.
        /// </summary>
        public OrderItemBeerInfoJson(
            System.Guid orderItemId,
            System.Guid productId,
            string commodityMark,
            decimal amount)
        {
            OrderItemId = orderItemId;
            ProductId = productId;
            CommodityMark = commodityMark;
            Amount = amount;
        }

        /// <summary>
        /// Guid позиции заказа
        /// </summary>
        public System.Guid OrderItemId { get; }

        /// <summary>
        /// Guid продукта
        /// </summary>
        public System.Guid ProductId { get; }

        /// <summary>
        /// КМ продукта
        /// </summary>
        public string CommodityMark { get; }

        /// <summary>
        /// Количество
        /// </summary>
        public decimal Amount { get; set; }
    }

    /// <summary>
    /// Информация о пивной позиции
    /// </summary>
    internal sealed class OrderItemBeerInfoJsonVersionWithLoadTTK
    {
        /// <summary>
        /// Builds the record that also carries price and portion data. Volume and LiterPrice are
        /// optional and default to 0, so a caller that omits them stores zero, not a missing value.
        /// SizeId is null when the item has no portion size.
        /// </summary>
        public OrderItemBeerInfoJsonVersionWithLoadTTK(
            System.Guid orderItemId,
            System.Guid productId,
            string commodityMark,
            decimal amount,
            decimal resultSum, 
            decimal portionVolume,
            System.Guid? sizeId,
            decimal volume = 0,
            decimal literPrice = 0)
        {
            OrderItemId = orderItemId;
            ProductId = productId;
            CommodityMark = commodityMark;
            Amount = amount;
            ResultSum = resultSum;
            // PortionVolume and Volume are kept as separate values, and neither is derived from
            // the other here; the caller supplies both.
            PortionVolume = portionVolume;
            SizeId = sizeId;
            Volume = volume;
            // LiterPrice is stored as given and is not checked against ResultSum or the volumes,
            // so the caller keeps them consistent.
            LiterPrice = literPrice;
        }

        /// <summary>
        /// Guid позиции заказа
        /// </summary>
        public System.Guid OrderItemId { get; }

        /// <summary>
        /// Guid продукта
        /// </summary>
        public System.Guid ProductId { get; }

        /// <summary>
        /// КМ продукта
        /// </summary>
        public string CommodityMark { get; }

        /// <summary>
        /// Количество
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Сумма с учетом НДС
        /// </summary>
        public decimal ResultSum { get; set; }
        
        /// <summary>
        /// Объём портции
        /// </summary>
        public decimal PortionVolume { get; set; }
        
        /// <summary>
        /// Guid порции
        /// </summary>
        public System.Guid? SizeId { get; set; }
        
        /// <summary>
        /// Объём блюда
        /// </summary>
        public decimal Volume { get; set; }
        
        /// <summary>
        /// Цена литра
        /// </summary>
        public decimal LiterPrice { get; set; }
    }
}
