/*
 * Truncates a decimal to a given number of fractional digits by subtracting the remainder of
 * division by that digit's step.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions
{
    /// <summary>
    /// Расширения для decimal
    /// </summary>
    public static class DecimalExtensions
    {
        public static decimal Floor(this decimal value, int decimals)
        {
            // For 12.345 and 2 the step is 0.01 and the remainder 0.005, giving 12.34; -12.345 has
            // remainder -0.005 and gives -12.34, toward zero.
            var div = value % (decimal)Math.Pow(10, -decimals);
            if (div == decimal.Zero)
                return value;

            var computedValue = value - div;

            return computedValue;
        }
    }
}
