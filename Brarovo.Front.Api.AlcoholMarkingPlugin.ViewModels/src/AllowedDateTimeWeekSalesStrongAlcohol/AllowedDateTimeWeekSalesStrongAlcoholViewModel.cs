/*
 * Holds a private copy of the weekly sale hours and edits it through a time-entry popup; the
 * per-day properties and the all-days pair read straight from that copy. Each picked time is first
 * applied to a trial set of the changed days. The copy is updated and every binding refreshed only
 * if each of those days still ends no earlier than it starts. Save copies the week again into
 * Result, so later edits here do not reach the caller's dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.AllowedDateTimeWeekSalesStrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.AllowedDateTimeWeekSalesStrongAlcohol
{
    /// <summary>
    /// Edits the weekly strong-alcohol sale hours. A start or end button opens the time entry for
    /// its day, or for every day (AllDays); an end before its start is refused. Save gives the
    /// edited week as Result and closes the window; closing otherwise leaves Result null.
    /// </summary>
    public sealed class AllowedDateTimeWeekSalesStrongAlcoholViewModel
        : WindowViewModelBase<IAllowedDateTimeWeekSalesStrongAlcoholViewModel>, IAllowedDateTimeWeekSalesStrongAlcoholViewModel
    {
        /// <summary>
        /// Owned by this view model. It is a copy of the caller's dictionary, so edits stay local
        /// until Save.
        /// </summary>
        private readonly Dictionary<DayOfWeek, StartEndTimeSpanConfigModel> week;

        public AllowedDateTimeWeekSalesStrongAlcoholViewModel(IReadOnlyDictionary<DayOfWeek, StartEndTimeSpanConfigModel> allowedSales)
        {
            // Every day read by key later must be present. The all-days text also reads Monday.
            week = allowedSales.ToDictionary(x => x.Key, x => x.Value);
            SelectStartTimeCommand = new Command<DayOfWeekWithAll>(day => SelectTime(day, true));
            SelectEndTimeCommand = new Command<DayOfWeekWithAll>(day => SelectTime(day, false));
            SaveResultCommand = new Command(() =>
            {
                Result = new Dictionary<DayOfWeek, StartEndTimeSpanConfigModel>(week);
                CloseBaseWindowAction?.Invoke();
            });
        }

        public override string Title { get; set; } = UIResources.SaleTimeSettings;

        public ICommand SaveResultCommand { get; }

        public Dictionary<DayOfWeek, StartEndTimeSpanConfigModel> Result { get; private set; }

        public ICommand SelectStartTimeCommand { get; }

        public ICommand SelectEndTimeCommand { get; }

        /// <summary>True while every day has the same hours; the all-days pair then shows them.</summary>
        public bool IsAllDaysChecked => week.Values.Distinct().Count() == 1;

        /// <summary>
        /// Monday stands in for every day because IsAllDaysChecked found all entries equal. hh\:mm
        /// prints, for example, "10:00". Empty text hides the pair while the days differ.
        /// </summary>
        public string AllDaysStart => IsAllDaysChecked ? $"{week[DayOfWeek.Monday].Start:hh\\:mm}" : string.Empty;

        public string AllDaysEnd => IsAllDaysChecked ? $"{week[DayOfWeek.Monday].End:hh\\:mm}" : string.Empty;

        public TimeSpan MondayStart => week[DayOfWeek.Monday].Start;
        public TimeSpan MondayEnd => week[DayOfWeek.Monday].End;
        public TimeSpan TuesdayStart => week[DayOfWeek.Tuesday].Start;
        public TimeSpan TuesdayEnd => week[DayOfWeek.Tuesday].End;
        public TimeSpan WednesdayStart => week[DayOfWeek.Wednesday].Start;
        public TimeSpan WednesdayEnd => week[DayOfWeek.Wednesday].End;
        public TimeSpan ThursdayStart => week[DayOfWeek.Thursday].Start;
        public TimeSpan ThursdayEnd => week[DayOfWeek.Thursday].End;
        public TimeSpan FridayStart => week[DayOfWeek.Friday].Start;
        public TimeSpan FridayEnd => week[DayOfWeek.Friday].End;
        public TimeSpan SaturdayStart => week[DayOfWeek.Saturday].Start;
        public TimeSpan SaturdayEnd => week[DayOfWeek.Saturday].End;
        public TimeSpan SundayStart => week[DayOfWeek.Sunday].Start;
        public TimeSpan SundayEnd => week[DayOfWeek.Sunday].End;

        private void SelectTime(DayOfWeekWithAll day, bool isStart)
        {
            // AllDays edits every key in the week; any other value maps to its single DayOfWeek.
            var days = day == DayOfWeekWithAll.AllDays ? week.Keys.ToList() : new List<DayOfWeek> { day.ToDayOfWeek() };
            // The popup opens on the first edited day's time. For AllDays, that is the first key
            // in the dictionary's enumeration.
            var current = week[days[0]];
            PopupContent = new TimeViewModel(time =>
            {
                // The popup closes before anything else, so a cancel (null time) leaves the week
                // untouched.
                PopupContent = null;
                if (time == null)
                {
                    return;
                }

                // Builds the changed entries without touching the week, each keeping its other
                // bound. For example, setting every start to 23:00 while Friday ends at 22:00
                // gives Friday 23:00–22:00. The check below refuses that, and no day changes.
                var changed = days.ToDictionary(d => d, d => isStart ? week[d] with { Start = time.Value } : week[d] with { End = time.Value });
                // Equal start and end are accepted; only an end strictly before its start is
                // refused.
                if (changed.Values.Any(x => x.End < x.Start))
                {
                    PopupContent = new OkMessageViewModel(UIResources.Error, UIResources.CannotSetEndSaleTimeGreaterThanStartTime,
                        () => PopupContent = null);
                    return;
                }

                foreach (var pair in changed)
                {
                    week[pair.Key] = pair.Value;
                }

                // An empty property name tells bindings that every property changed, which
                // refreshes the day values, the all-days pair and the check box at once.
                RaisePropertyChanged(string.Empty);
            }, isStart ? current.Start : current.End,
                isStart ? UIResources.SetStrongAlcoholSaleStartInHours : UIResources.SetStrongAlcoholSaleEndInHours);
        }
    }
}
