/*
 * Holds draught beer records for an order. Besides product, commodity mark and amount, each record
 * carries the result sum, portion volume, size, volume and price per liter. The order-level object
 * keeps the records in a list. Clone copies that list but shares the item objects, so editing a
 * settable value on a cloned item also edits the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK
{
    internal sealed class OrderBeerInfoJsonVersionWithLoadTTK : ICloneable
    {
        public List<OrderItemBeerInfoJsonVersionWithLoadTTK> Items { get; } = new List<OrderItemBeerInfoJsonVersionWithLoadTTK>();

        public OrderBeerInfoJsonVersionWithLoadTTK()
        {
        }

        internal OrderBeerInfoJsonVersionWithLoadTTK(List<OrderItemBeerInfoJsonVersionWithLoadTTK> items)
        {
            this.Items = items;
        }

        public object Clone()
        {
            return new OrderBeerInfoJsonVersionWithLoadTTK(this.Items.ToList());
        }
    }

    internal sealed class OrderItemBeerInfoJsonVersionWithLoadTTK
    {
        /// <summary>
        /// Volume and LiterPrice are optional and default to 0 when not passed, and SizeId may be
        /// null. Only the identifiers and the commodity mark are fixed after construction.
        /// </summary>
        public OrderItemBeerInfoJsonVersionWithLoadTTK(
            Guid orderItemId,
            Guid productId,
            string commodityMark,
            decimal amount,
            decimal resultSum,
            decimal portionVolume,
            Guid? sizeId,
            decimal volume = 0,
            decimal literPrice = 0)
        {
            OrderItemId = orderItemId;
            ProductId = productId;
            CommodityMark = commodityMark;
            this.Amount = amount;
            this.ResultSum = resultSum;
            this.PortionVolume = portionVolume;
            this.SizeId = sizeId;
            this.Volume = volume;
            this.LiterPrice = literPrice;
        }

        public Guid OrderItemId { get; }

        public Guid ProductId { get; }

        public string CommodityMark { get; }

        public decimal Amount { get; set; }

        public decimal ResultSum { get; set; }

        public decimal PortionVolume { get; set; }

        public Guid? SizeId { get; set; }

        public decimal Volume { get; set; }

        public decimal LiterPrice { get; set; }
    }
}
