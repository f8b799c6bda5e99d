/*
 * Builds a seven-line text of allowed sale windows from Monday through Sunday, each line a
 * localized short day name followed by that day's start and end times.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using static Brarovo.Front.Api.AlcoholMarkingPlugin.Localization.UIResources;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers
{
    public static class AllowedTimeSpanWeekSalesStrongAlcoholHelper
    {
        public static string GetStringValueForAllDaysOfWeek(IReadOnlyDictionary<DayOfWeek, StartEndTimeSpanConfigModel> allowedSaleTime)
        {
            // Every day must be a key, or the indexer throws KeyNotFoundException. Times use the
            // TimeSpan pattern hh\\:mm with an escaped colon, so any days component is not shown;
            // a Start of 9 h and an End of 23 h render as 09:00 - 23:00. Lines are joined with
            // Environment.NewLine and there is no trailing newline.
            return $"{MondayShort}: {allowedSaleTime[DayOfWeek.Monday].Start:hh\\:mm} - {allowedSaleTime[DayOfWeek.Monday].End:hh\\:mm}" + Environment.NewLine +
                   $"{TuesdayShort}: {allowedSaleTime[DayOfWeek.Tuesday].Start:hh\\:mm} - {allowedSaleTime[DayOfWeek.Tuesday].End:hh\\:mm}" + Environment.NewLine +
                   $"{WednesdayShort}: {allowedSaleTime[DayOfWeek.Wednesday].Start:hh\\:mm} - {allowedSaleTime[DayOfWeek.Wednesday].End:hh\\:mm}" + Environment.NewLine +
                   $"{ThursdayShort}: {allowedSaleTime[DayOfWeek.Thursday].Start:hh\\:mm} - {allowedSaleTime[DayOfWeek.Thursday].End:hh\\:mm}" + Environment.NewLine +
                   $"{FridayShort}: {allowedSaleTime[DayOfWeek.Friday].Start:hh\\:mm} - {allowedSaleTime[DayOfWeek.Friday].End:hh\\:mm}" + Environment.NewLine +
                   $"{SaturdayShort}: {allowedSaleTime[DayOfWeek.Saturday].Start:hh\\:mm} - {allowedSaleTime[DayOfWeek.Saturday].End:hh\\:mm}" + Environment.NewLine +
                   $"{SundayShort}: {allowedSaleTime[DayOfWeek.Sunday].Start:hh\\:mm} - {allowedSaleTime[DayOfWeek.Sunday].End:hh\\:mm}";
        }
    }
}
