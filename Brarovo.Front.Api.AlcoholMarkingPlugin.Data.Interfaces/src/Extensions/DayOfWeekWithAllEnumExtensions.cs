/*
 * Converts a DayOfWeekWithAll value to the matching System.DayOfWeek, one case per weekday, so
 * plugin values can be compared with framework dates.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions
{
    public static class DayOfWeekWithAllEnumExtensions
    {
        public static DayOfWeek ToDayOfWeek(this DayOfWeekWithAll dayOfWeekWithAll)
        {
            switch (dayOfWeekWithAll)
            {
                case DayOfWeekWithAll.Monday:
                    return DayOfWeek.Monday;
                case DayOfWeekWithAll.Tuesday:
                    return DayOfWeek.Tuesday; 
                case DayOfWeekWithAll.Wednesday:
                    return DayOfWeek.Wednesday;
                case DayOfWeekWithAll.Thursday:
                    return DayOfWeek.Thursday;
                case DayOfWeekWithAll.Friday:
                    return DayOfWeek.Friday;
                case DayOfWeekWithAll.Saturday:
                    return DayOfWeek.Saturday;
                case DayOfWeekWithAll.Sunday:
                    return DayOfWeek.Sunday;
                // Any value outside the seven weekdays listed above has no single DayOfWeek
                // equivalent and throws ArgumentOutOfRangeException, so callers must handle such
                // values before converting.
                default:
                    throw new ArgumentOutOfRangeException(nameof(dayOfWeekWithAll), dayOfWeekWithAll, null);
            }
        }
    }
}
