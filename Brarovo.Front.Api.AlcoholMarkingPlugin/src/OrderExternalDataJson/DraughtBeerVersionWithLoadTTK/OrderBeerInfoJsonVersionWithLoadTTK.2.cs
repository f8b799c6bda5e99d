/*
 * Holds an order's draught beer positions, including portion, size and price data, and can copy
 * itself.
 */
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK
{
    /// <summary>
    /// Данные о пиве разливном в заказе.
    /// </summary>
    internal sealed class OrderBeerInfoJsonVersionWithLoadTTK : System.ICloneable
    {
        public List<OrderItemBeerInfoJsonVersionWithLoadTTK> Items { get; } = new List<OrderItemBeerInfoJsonVersionWithLoadTTK>();
        
        public OrderBeerInfoJsonVersionWithLoadTTK()
        {
        }

        internal OrderBeerInfoJsonVersionWithLoadTTK(List<OrderItemBeerInfoJsonVersionWithLoadTTK> items)
        {
            // Stores the caller's list as given. Clone passes a fresh list here, so only the list
            // is separate, not its items.
            Items = items;
        }

        public object Clone()
        {
            return new OrderBeerInfoJsonVersionWithLoadTTK(Items.ToList());
        }
    }
}
