/*
 * Holds the draught beer positions of an order and can produce a copy with a new list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeer
{
    /// <summary>
    /// Данные о пиве разливном в заказе.
    /// </summary>
    internal sealed class OrderBeerInfoJson : System.ICloneable
    {
        public List<OrderItemBeerInfoJson> Items { get; } = new List<OrderItemBeerInfoJson>();

        public OrderBeerInfoJson()
        {
        }

        internal OrderBeerInfoJson(List<OrderItemBeerInfoJson> items)
        {
            Items = items;
        }

        public object Clone()
        {
            // Items are shared, so setting Amount on an item of the clone also changes it in the
            // original.
            return new OrderBeerInfoJson(Items.ToList());
        }
    }
}
