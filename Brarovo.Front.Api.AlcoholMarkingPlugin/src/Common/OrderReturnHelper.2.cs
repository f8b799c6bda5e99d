/*
 * Picks sale items of one product until a requested return volume is covered. Whole items are
 * added to the return list, and the last item is trimmed to the amount still needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    internal static class OrderReturnHelper
    {
        internal static void SetReturnOrderSaleData(Guid productId, int returnVolume,
            IEnumerable<IOrderSaleDataEntityItem> orderSaleData,
            ref List<IOrderSaleDataEntityItem> returnOrderSaleData, bool isCocktails)
        {
            // Items already in the return list, by the items' default equality, are skipped, so
            // repeated calls on the same list don't pick an item twice.
            foreach (var item in orderSaleData.Except(returnOrderSaleData))
            {
                if (returnVolume <= 0)
                {
                    return;
                }

                if (item.ProductId != productId)
                {
                    continue;
                }

                var tempReturnVolume = returnVolume;

                var fullVolume = isCocktails ? item.CocktailsVolume : item.ClosedVolume;

                returnVolume -= fullVolume;

                if (returnVolume >= 0)
                {
                    returnOrderSaleData.Add(item);
                    continue;
                }

                // For a partial cover, the item's volume is overwritten with what remained. For
                // example, returning 150 over items of 100 and 100 takes the first whole and cuts
                // the second to 50.
                if (isCocktails)
                {
                    item.CocktailsVolume = tempReturnVolume;
                }
                else
                {
                    item.ClosedVolume = tempReturnVolume;
                }

                returnOrderSaleData.Add(item);

                break;
            }
        }
    }
}
