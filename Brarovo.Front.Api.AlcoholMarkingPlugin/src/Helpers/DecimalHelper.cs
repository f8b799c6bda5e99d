using System.Globalization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers
{
    public sealed class DecimalHelper
    {
        /// <summary>
        /// Convert a string to a decimal accepting both a dot and a comma as the decimal separator,
        /// regardless of the user's language
        /// </summary>
        public bool TryParseWithInvariantSeparator(string s, out decimal result)
        {
            //Replace a comma with the separator of the user's language
            s = s.Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

            //Replace a dot with the separator of the user's language
            s = s.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

            // Both ',' and '.' become the decimal separator, so "1,234.5" has two separators and
            // fails. A null input throws on Replace.
            var parseResult = decimal.TryParse(s, out result);
            return parseResult;
        }
    }
}
