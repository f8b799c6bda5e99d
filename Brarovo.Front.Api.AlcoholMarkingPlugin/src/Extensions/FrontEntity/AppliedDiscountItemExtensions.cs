/*
 * Looks up how much of an applied discount falls on one order line, keyed by the line's Id. It
 * returns zero when the discount has no entry for that line, and throws if no line is given.
 */
using System;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity
{
    internal static class AppliedDiscountItemExtensions
    {
        public static decimal GetDiscountSumFor(this IAppliedDiscountItem discount, IOrderProductItem orderEntry)
        {
            if (orderEntry is null) throw new ArgumentNullException(nameof(orderEntry));
            return discount.DiscountSumByOrderItemId.TryGetValue(orderEntry.Id, out var discountSum) ? discountSum : Decimal.Zero;
        }
    }
}
