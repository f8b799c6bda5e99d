/*
 * Holds the strong alcohol items of an order. Clone builds a new list of the same item objects, so
 * a change to an item's Amount through the copy shows in the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.StrongAlcohol
{
    internal class OrderStrongAlcoholInfoJson : ICloneable
    {
        public List<OrderItemStrongAlcoholInfoJson> Items { get; } = new List<OrderItemStrongAlcoholInfoJson>();

        public OrderStrongAlcoholInfoJson()
        {
        }

        internal OrderStrongAlcoholInfoJson(List<OrderItemStrongAlcoholInfoJson> items)
        {
            this.Items = items;
        }

        public object Clone()
        {
            return new OrderStrongAlcoholInfoJson(this.Items.ToList());
        }
    }
}
