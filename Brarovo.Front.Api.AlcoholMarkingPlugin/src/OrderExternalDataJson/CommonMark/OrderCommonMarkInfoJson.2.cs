/*
 * Holds the list of products in an order that carry a common marking code, and can copy itself.
 */
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark
{
    /// <summary>
    /// Данные о товарах, которые помечаются общим кодом маркировки, в заказе.
    /// </summary>
    internal sealed class OrderCommonMarkInfoJson : System.ICloneable
    {
        public List<OrderItemCommonMarkInfoJson> Items { get; set; } = new List<OrderItemCommonMarkInfoJson>();

        public OrderCommonMarkInfoJson()
        {
        }

        internal OrderCommonMarkInfoJson(List<OrderItemCommonMarkInfoJson> items)
        {
            Items = items;
        }

        public object Clone()
        {
            // Copies the list but not the items; original and clone share the same item objects.
            return new OrderCommonMarkInfoJson(Items.ToList());
        }
    }
}
