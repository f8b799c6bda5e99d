/*
 * Looks up how much of an applied discount falls on one order item, using that item's Id as the
 * key.
 */
#region Imports

using System;
using Brarovo.Front.Api.Data.Orders;

#endregion

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity
{
    internal static class AppliedDiscountItemExtensions
    {
        #region Public methods

        public static decimal GetDiscountSumFor(this IAppliedDiscountItem discount, IOrderProductItem orderEntry)
        {
            if (orderEntry == null)
            {
                throw new ArgumentNullException("orderEntry");
            }

            var discountSumByOrderId = discount.DiscountSumByOrderItemId;

            // Items that are absent from the discount's per-item map get zero. For example, a
            // discount spread only over other lines yields 0m for this one.
            return discountSumByOrderId.TryGetValue(orderEntry.Id, out var discountSum) ? discountSum : 0m;
        }

        #endregion
    }
}
