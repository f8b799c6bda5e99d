/*
 * Holds draught beer records for an order as a serializable list, each with its order item,
 * product, commodity mark and amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeer
{
    internal sealed class OrderBeerInfoJson : ICloneable
    {
        public List<OrderItemBeerInfoJson> Items { get; } = new List<OrderItemBeerInfoJson>();

        public OrderBeerInfoJson()
        {
        }

        internal OrderBeerInfoJson(List<OrderItemBeerInfoJson> items)
        {
            // Items has no setter, so the list can only be replaced here. The given list is stored
            // as is, without copying.
            this.Items = items;
        }

        public object Clone()
        {
            // The copy gets a new list but shares the item objects, so changing Amount on an item
            // through the clone also changes it in the original.
            return new OrderBeerInfoJson(this.Items.ToList());
        }
    }

    internal sealed class OrderItemBeerInfoJson
    {
        public OrderItemBeerInfoJson(
            Guid orderItemId,
            Guid productId,
            string commodityMark,
            decimal amount)
        {
            OrderItemId = orderItemId;
            ProductId = productId;
            CommodityMark = commodityMark;
            this.Amount = amount;
        }

        public Guid OrderItemId { get; }

        public Guid ProductId { get; }

        public string CommodityMark { get; }

        public decimal Amount { get; set; }
    }
}
