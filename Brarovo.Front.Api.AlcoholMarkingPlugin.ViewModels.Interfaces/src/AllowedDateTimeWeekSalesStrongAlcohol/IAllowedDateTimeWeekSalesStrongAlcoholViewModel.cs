/*
 * Describes a window view model for setting a start and end time of day for each weekday, with an
 * all-days option. It exposes only getters and commands, so whatever edits the times happens
 * inside the implementation. The chosen times come back as a dictionary keyed by day.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.AllowedDateTimeWeekSalesStrongAlcohol
{
    public interface IAllowedDateTimeWeekSalesStrongAlcoholViewModel : IWindowViewModelBase<IAllowedDateTimeWeekSalesStrongAlcoholViewModel>
    {
        ICommand SaveResultCommand { get; }
        /// <summary>
        /// Keyed by DayOfWeek, so each day can hold at most one StartEndTimeSpanConfigModel.
        /// </summary>
        Dictionary<DayOfWeek, StartEndTimeSpanConfigModel> Result { get; }

        ICommand SelectStartTimeCommand { get; }
        ICommand SelectEndTimeCommand { get; }

        bool IsAllDaysChecked { get; }
        /// <summary>
        /// The all-days bounds are strings, while the per-day bounds below are TimeSpan values, so
        /// a view that binds both must format them differently.
        /// </summary>
        string AllDaysStart { get; }
        string AllDaysEnd { get; }

        TimeSpan MondayStart { get; }
        TimeSpan MondayEnd { get; }

        TimeSpan TuesdayStart { get; }
        TimeSpan TuesdayEnd { get; }

        TimeSpan WednesdayStart { get; }
        TimeSpan WednesdayEnd { get; }

        TimeSpan ThursdayStart { get; }
        TimeSpan ThursdayEnd { get; }

        TimeSpan FridayStart { get; }
        TimeSpan FridayEnd { get; }

        TimeSpan SaturdayStart { get; }
        TimeSpan SaturdayEnd { get; }

        TimeSpan SundayStart { get; }
        TimeSpan SundayEnd { get; }
    }
}
