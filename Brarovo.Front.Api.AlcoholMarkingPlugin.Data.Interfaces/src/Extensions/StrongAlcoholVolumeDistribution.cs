/*
 * Converts fractional millilitre amounts to whole millilitres per base document and product,
 * keeping each document's total equal to its rounded exact total. ToExactMl produces the exact
 * amounts from a quantity and a volume in litres.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions
{
    public static class StrongAlcoholVolumeDistribution
    {
        public static Dictionary<(Guid BaseDocumentId, Guid ProductId), int> DistributeMl(
            this IEnumerable<(Guid BaseDocumentId, Guid ProductId, decimal AmountMl)> items)
        {
            var result = new Dictionary<(Guid, Guid), int>();
            if (items == null)
            {
                return result;
            }

            // Non-positive amounts are dropped and get no entry in the result. Duplicate document
            // and product pairs are summed first.
            var baseDocumentGroups = items
                .Where(x => x.AmountMl > 0m)
                .GroupBy(x => (x.BaseDocumentId, x.ProductId))
                .Select(g => (Key: g.Key, AmountMl: g.Sum(x => x.AmountMl)))
                .GroupBy(x => x.Key.BaseDocumentId);

            foreach (var baseDocumentGroup in baseDocumentGroups)
            {
                var rows = baseDocumentGroup
                    .OrderBy(x => x.Key.ProductId)
                    .Select(x => (x.Key, x.AmountMl, RoundDown: (int)Math.Floor(x.AmountMl)))
                    .ToList();

                // Largest remainder: each row starts at its floor, and the shortfall from the
                // rounded total goes one millilitre at a time to the largest remainders. Example:
                // 1.5 and 1.5 floor to 1 and 1, the total rounds to 3, so extraMl is 1.
                var extraMl = (int)Math.Round(rows.Sum(x => x.AmountMl), MidpointRounding.AwayFromZero)
                    - rows.Sum(x => x.RoundDown);

                var favoredProducts = rows
                    .Select((x, index) => (x.Key, RemainderMl: x.AmountMl - x.RoundDown, Index: index))
                    .OrderByDescending(x => x.RemainderMl).ThenBy(x => x.Index)
                    .Take(Math.Max(0, extraMl))
                    .Select(x => x.Key)
                    .ToHashSet();

                foreach (var item in rows)
                {
                    result[item.Key] = item.RoundDown + (favoredProducts.Contains(item.Key) ? 1 : 0);
                }
            }

            return result;
        }

        public static decimal ToExactMl(this decimal amount, decimal volumeLiters)
        {
            // Example: 2 units of 0.5 litres give 1000 ml.
            return amount * volumeLiters * 1000m;
        }
    }
}
