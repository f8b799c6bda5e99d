/*
 * Newtonsoft ISO date converter whose read and write pattern is fixed by the constructor argument,
 * so each property attribute chooses its own date format.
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
