/*
 * Keeps those product menu items whose raw product has at least one item in the full list that
 * IsDish reports as a dish.
 */
#region Imports

using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity;

#endregion

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions
{
    public static class ListMenuItemProductInfoEntityItemExtensions
    {
        #region Public methods

        public static IEnumerable<IMenuItemProductInfoEntityItem> FilterOnlyProductsWithoutDishes(
            this IList<IMenuItemProductInfoEntityItem> productMenuItems,
            IList<IMenuItemProductInfoEntityItem> allMenuItems)
        {
            // Grouping by RawProductId gives each raw product the list of all its menu items, for
            // lookup.
            var allMenuItemsDict = allMenuItems
                .GroupBy(i => i.RawProductId)
                .ToDictionary(i => i.Key, i => i.ToList());

            // Every RawProductId in productMenuItems must also occur in allMenuItems, or the
            // indexer throws KeyNotFoundException. The result is lazy, so this happens only when
            // it is enumerated.
            return productMenuItems
                .Where(p => allMenuItemsDict[p.RawProductId].Any(i => i.IsDish()));
        }

        #endregion
    }
}
