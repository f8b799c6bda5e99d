using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions
{
    public static class DecimalExtensions
    {
        /// <summary>
        /// Округляет число вниз.
        /// </summary>
        /// <param name="value">Исходное число.</param>
        /// <param name="decimals">Количество знаков после запятой в результирующем числе.</param>
        /// <returns>Округленное вниз число.</returns>
        public static decimal Floor(this decimal value, int decimals)
        {
            // For example, 2.567 with 2 decimals gives 2.567 % 0.01 = 0.007, so the result is
            // 2.56. The remainder keeps the sign of the value, so -2.567 becomes -2.56, rounding
            // toward zero.
            var dif = value % ((decimal) Math.Pow(10, -decimals));
            if (dif == 0)
                return value;
            return value - dif;
        }
    }
}
