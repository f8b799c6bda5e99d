/*
 * Converts a WithdrawalReason to the fixed code string used for Chestny Znak withdrawal requests.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions
{
    public static class WithdrawalReasonExtensions
    {
        public static string GetChestnyZnakString(this WithdrawalReason productGroup)
        {
            switch (productGroup)
            {
                case WithdrawalReason.Packing:
                    return "PACKING";
                case WithdrawalReason.ProductionUse:
                    return "PRODUCTION_USE";
                case WithdrawalReason.Retail:
                    return "RETAIL";
                // Values not listed have no code and throw.
                default:
                    throw new ArgumentOutOfRangeException(nameof(productGroup), productGroup, null);
            }
        }
    }
}
