/*
 * Turns a withdrawal reason into its localized interface text. Packing, ProductionUse and Retail
 * each map to their own resource string. Any other value, such as an undefined number cast to the
 * enum, throws ArgumentOutOfRangeException.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions
{
    /// <summary>
    /// Методы расширения для работы с причинами списания.
    /// </summary>
    public static class WithdrawalReasonExtensions
    {
        /// <summary>
        /// Возвращает человекопонятное представление причины списания.
        /// </summary>
        public static string GetUserString(this WithdrawalReason state)
        {
            string userString;
            switch (state)
            {
                case WithdrawalReason.Packing:
                    userString = UIResources.Packing;
                    break;
                case WithdrawalReason.ProductionUse:
                    userString = UIResources.ProductionUse;
                    break;
                case WithdrawalReason.Retail:
                    userString = UIResources.Retail;
                    break;
                default:
                    // An unmapped reason throws here instead of returning an empty or null string,
                    // so a newly added enum member needs its own case.
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }

            return userString;
        }
    }
}
