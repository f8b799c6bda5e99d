using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions
{
    public static class ListMenuItemProductInfoEntityItemExtensions
    {
        /// <summary>
        /// Позволяет отфильтровать продукты, которые не прикреплены к блюдам, из переданных allMenuItems данных.
        /// У которых <see cref="IMenuItemProductInfoEntityItem.RawProductId"/> нет 
        /// соответствующего <see cref="IMenuItemProductInfoEntityItem"/> с <see cref="Entity.MenuItemProductInfoEntityItemExtensions.IsDish"/>
        /// </summary>
        public static IEnumerable<IMenuItemProductInfoEntityItem> FilterOnlyProductsWithoutDishes(this IList<IMenuItemProductInfoEntityItem> productMenuItems, IList<IMenuItemProductInfoEntityItem> allMenuItems)
        {
            // Items are grouped by RawProductId, and a product is kept if any item in its group is
            // a dish.
            var allMenuItemsDict = allMenuItems.GroupBy(i => i.RawProductId).ToDictionary(i => i.Key, i => i.ToList());
            // Each product's RawProductId must appear in allMenuItems. Otherwise the dictionary
            // indexer throws KeyNotFoundException.
            return productMenuItems.Where(p => allMenuItemsDict[p.RawProductId].Any(i => i.IsDish()));
        }
    }
}
