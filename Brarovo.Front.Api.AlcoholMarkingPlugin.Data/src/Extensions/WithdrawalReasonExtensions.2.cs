using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions
{
    /// <summary>
    /// Дополнительные методы для типа <see cref="WithdrawalReason"/>
    /// </summary>
    public static class WithdrawalReasonExtensions
    {
        /// <summary>
        /// Возвращает локализованное значение в зависимости от заданного параметра
        /// </summary>
        /// <param name="state">Параметр для определения локализованной строки</param>
        /// <returns>Локализованная строка в зависимости от заданного параметра</returns>
        public static string GetUserString(this WithdrawalReason state)
        {
            // Each reason maps to a resource string that follows the current UI culture.
            switch (state)
            {
                case WithdrawalReason.Packing:
                    return UIResources.Packing;
                case WithdrawalReason.ProductionUse:
                    return UIResources.ProductionUse;
                case WithdrawalReason.Retail:
                    return UIResources.Retail;
                default:
                    // Reasons with no case here, including undefined casted integers, throw rather
                    // than show an empty label.
                    throw new System.ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}
