/*
 * A Newtonsoft.Json IsoDateTimeConverter whose constructor sets the DateTimeFormat used when
 * writing and parsing dates.
 */
using Newtonsoft.Json.Converters;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Converters
{
    internal sealed class DateTimeConverter : IsoDateTimeConverter
    {
        public DateTimeConverter(string format)
        {
            DateTimeFormat = format;
        }
    }
}
