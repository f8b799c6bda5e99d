/*
 * Holds a serializable list of products, each with its GTIN. Clone returns an object with a new
 * list holding the same item objects, so adding or removing entries in the copy leaves the
 * original list unchanged. The items have no setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark
{
    internal sealed class OrderCommonMarkInfoJson : ICloneable
    {
        public List<OrderItemCommonMarkInfoJson> Items { get; set; } = new List<OrderItemCommonMarkInfoJson>();

        public OrderCommonMarkInfoJson()
        {
        }

        internal OrderCommonMarkInfoJson(List<OrderItemCommonMarkInfoJson> items)
        {
            this.Items = items;
        }

        public object Clone()
        {
            return new OrderCommonMarkInfoJson(this.Items.ToList());
        }
    }

    internal sealed class OrderItemCommonMarkInfoJson
    {
        public OrderItemCommonMarkInfoJson(
            Guid productId,
            string gtin)
        {
            this.ProductId = productId;
            this.Gtin = gtin;
        }

        public Guid ProductId { get; }

        public string Gtin { get; }
    }
}
