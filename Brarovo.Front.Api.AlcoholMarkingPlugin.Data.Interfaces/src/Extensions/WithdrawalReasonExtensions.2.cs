/*
 * Converts a withdrawal reason into its uppercase Chestny Znak reason code.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions
{
    public static class WithdrawalReasonExtensions
    {
        public static string GetChestnyZnakString(this Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums.WithdrawalReason productGroup)
        {
            // Aliases share values, so SaleBeer and MeatProductsInBag give RETAIL and
            // VolumetricAccounting gives PACKING. Furs is 3, has no case and throws
            // ArgumentOutOfRangeException.
            switch (productGroup) {
                case Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums.WithdrawalReason.Packing:
                    return "PACKING";
                case Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums.WithdrawalReason.ProductionUse:
                    return "PRODUCTION_USE";
                case Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums.WithdrawalReason.Retail:
                    return "RETAIL";
                default:
                    throw new ArgumentOutOfRangeException(nameof(productGroup), productGroup, null);
            }
        }
    }
}
