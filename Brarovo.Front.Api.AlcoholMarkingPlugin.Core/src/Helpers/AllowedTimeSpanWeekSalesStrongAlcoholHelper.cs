/*
 * Turns a table of allowed sale windows per weekday into multi-line text, one line per day from
 * Monday to Sunday, each showing a short localized day name with start and end times.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;

public static class AllowedTimeSpanWeekSalesStrongAlcoholHelper
{
    /// <summary>
    /// The dictionary must hold all seven days; a missing day makes the indexer throw
    /// KeyNotFoundException.
    /// </summary>
    public static string GetStringValueForAllDaysOfWeek(this IReadOnlyDictionary<DayOfWeek, StartEndTimeSpanConfigModel> allowedSaleTime)
    {
        // The backslash escapes the colon for TimeSpan formatting; hh shows only the hours part,
        // so a span of a day or more loses its days. A Monday window of 10:00 to 22:00 gives the
        // short Monday name followed by "10:00 - 22:00". The last line has no trailing newline.
        return $"{UIResources.MondayShort}: {allowedSaleTime[DayOfWeek.Monday].Start:hh\\:mm} - {allowedSaleTime[DayOfWeek.Monday].End:hh\\:mm}{Environment.NewLine}" +
            $"{UIResources.TuesdayShort}: {allowedSaleTime[DayOfWeek.Tuesday].Start:hh\\:mm} - {allowedSaleTime[DayOfWeek.Tuesday].End:hh\\:mm}{Environment.NewLine}" +
            $"{UIResources.WednesdayShort}: {allowedSaleTime[DayOfWeek.Wednesday].Start:hh\\:mm} - {allowedSaleTime[DayOfWeek.Wednesday].End:hh\\:mm}{Environment.NewLine}" +
            $"{UIResources.ThursdayShort}: {allowedSaleTime[DayOfWeek.Thursday].Start:hh\\:mm} - {allowedSaleTime[DayOfWeek.Thursday].End:hh\\:mm}{Environment.NewLine}" +
            $"{UIResources.FridayShort}: {allowedSaleTime[DayOfWeek.Friday].Start:hh\\:mm} - {allowedSaleTime[DayOfWeek.Friday].End:hh\\:mm}{Environment.NewLine}" +
            $"{UIResources.SaturdayShort}: {allowedSaleTime[DayOfWeek.Saturday].Start:hh\\:mm} - {allowedSaleTime[DayOfWeek.Saturday].End:hh\\:mm}{Environment.NewLine}" +
            $"{UIResources.SundayShort}: {allowedSaleTime[DayOfWeek.Sunday].Start:hh\\:mm} - {allowedSaleTime[DayOfWeek.Sunday].End:hh\\:mm}";
    }
}
