/*
 * Holds the strong-alcohol positions of an order and copies itself shallowly.
 */
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.StrongAlcohol
{
    internal class OrderStrongAlcoholInfoJson : System.ICloneable
    {
        public List<OrderItemStrongAlcoholInfoJson> Items { get; } = new List<OrderItemStrongAlcoholInfoJson>();

        public OrderStrongAlcoholInfoJson() { }

        internal OrderStrongAlcoholInfoJson(List<OrderItemStrongAlcoholInfoJson> items)
        {
            Items = items;
        }
        
        public object Clone()
        {
            // Builds a new list over the same item objects. A null Items list, which the internal
            // constructor allows, makes ToList throw ArgumentNullException.
            return new OrderStrongAlcoholInfoJson(Items.ToList());
        }
    }
}
