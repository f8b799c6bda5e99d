/*
 * Maps the plugin's day enum, which puts AllDays before the weekdays, onto System.DayOfWeek one
 * day at a time.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions
{
    public static class DayOfWeekWithAllEnumExtensions
    {
        /// <summary>
        /// Конвертирует в стандартный тип <see cref="T:DayOfWeek"/>.
        /// </summary>
        public static DayOfWeek ToDayOfWeek(this Enums.DayOfWeekWithAll dayOfWeekWithAll)
        {
            // The mapping goes case by case and not by number: Monday is 1 in both enums, but
            // Sunday is 7 here and 0 in DayOfWeek, so a cast would turn Sunday into the undefined
            // DayOfWeek value 7.
            switch (dayOfWeekWithAll)
            {
                case Enums.DayOfWeekWithAll.Monday:
                    return DayOfWeek.Monday;
                case Enums.DayOfWeekWithAll.Tuesday:
                    return DayOfWeek.Tuesday;
                case Enums.DayOfWeekWithAll.Wednesday:
                    return DayOfWeek.Wednesday;
                case Enums.DayOfWeekWithAll.Thursday:
                    return DayOfWeek.Thursday;
                case Enums.DayOfWeekWithAll.Friday:
                    return DayOfWeek.Friday;
                case Enums.DayOfWeekWithAll.Saturday:
                    return DayOfWeek.Saturday;
                case Enums.DayOfWeekWithAll.Sunday:
                    return DayOfWeek.Sunday;
                // AllDays stands for no single DayOfWeek and throws ArgumentOutOfRangeException
                // here, so callers have to handle it before calling.
                default:
                    throw new ArgumentOutOfRangeException(nameof(dayOfWeekWithAll), dayOfWeekWithAll, null);
            }
        }
    }
}
