/*
 * Parses a decimal after turning both commas and dots into the current culture's decimal
 * separator, so either typed separator is accepted.
 */
using System.Globalization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers
{
    public sealed class DecimalHelper
    {
        public bool TryParseWithInvariantSeparator(string s, out decimal result)
        {
            s = s.Replace(
                ",",
                CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

            s = s.Replace(
                ".",
                CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

            // Parses with the current culture, which matches the separator substituted above.
            bool flag = decimal.TryParse(s, out result);

            return flag;
        }
    }
}
