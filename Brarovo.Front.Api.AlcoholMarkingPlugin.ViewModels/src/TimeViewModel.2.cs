/*
 * Collects a time of day as hours 0-23 and minutes 0-59, either with arrow buttons or by typing
 * digits one at a time. CurrentDigit tracks which of the four positions the next typed digit
 * fills. Each accepted digit moves it to the next position, and after the last minute digit it
 * returns to the first hour digit. Digits that would make an invalid time are ignored and leave
 * the position unchanged. Save passes the current Hours and Minutes to the close callback, and the
 * close command passes null.
 */
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels
{
    /// <summary>
    /// ViewModel для окна ввода времени
    /// </summary>
    public sealed class TimeViewModel : WindowViewModelBase<ITimeViewModel>, ITimeViewModel
    {
        /// <summary>
        /// Exclusive upper bound for hours, checked when a typed digit would form the hour value.
        /// </summary>
        private const int MaxHours = 24;
        private const int MaxMinutes = 60;

        private readonly Action<TimeSpan?> closeAction;

        public TimeViewModel(Action<TimeSpan?> closeAction, TimeSpan defaultValue = default, string title = null)
        {
            this.closeAction = closeAction;

            Input = defaultValue;
            Title = title ?? UIResources.Input;

            // Typing always starts at the tens of hours, whatever defaultValue holds.
            CurrentDigit = HourMinuteDigit.HourFirstDigit;

            SaveResultCommand = new Command(SaveResultMethod);
            CloseCommand = new Command(() => { closeAction.Invoke(null); });

            NumberButtonCommand = new Command<int>(NumberButtonMethod);

            HourUpArrowPressedCommand = new Command(() =>
            {
                // The arrows clamp rather than wrap: 23 stays 23 on up and 0 stays 0 on down; the
                // minute arrows do the same at 59 and 0.
                if (Hours == 23)
                    return;

                Hours++;
            });
            HourDownArrowPressedCommand = new Command(() =>
            {
                if (Hours == 0)
                    return;

                Hours--;
            });

            MinuteUpArrowPressedCommand = new Command(() =>
            {
                if (Minutes == 59)
                    return;

                Minutes++;
            });
            MinuteDownArrowPressedCommand = new Command(() =>
            {
                if (Minutes == 0)
                    return;

                Minutes--;
            });
        }

        /// <summary>
        /// Заголовок окна
        /// </summary>
        public override string Title { get; set; }

        /// <summary>
        /// Вводимое значение
        /// </summary>
        public TimeSpan Input
        {
            // Seconds are always zero in the built value.
            get { return new TimeSpan(Hours, Minutes, 0); }
            set
            {
                // Only the hour and minute components are taken, so days and seconds are dropped:
                // 1.02:30:45 becomes Hours 2, Minutes 30.
                Hours = value.Hours;
                Minutes = value.Minutes;
            }
        }

        /// <summary>
        /// Результат ввода
        /// </summary>
        private TimeSpan? Result { get; set; }

        /// <summary>
        /// Команда применения результата
        /// </summary>
        public ICommand SaveResultCommand { get; }

        /// <summary>
        /// Команда закрытия окна с помощью крестика
        /// </summary>
        public ICommand CloseCommand { get; }

        /// <summary>
        /// Команда нажатия на цифру
        /// </summary>
        public Command<int> NumberButtonCommand { get; }

        /// <summary>
        /// Команда нажатия на стрелочку увеличения часов
        /// </summary>
        public ICommand HourUpArrowPressedCommand { get; }

        /// <summary>
        /// Команда нажатия на стрелочку уменьшения часов
        /// </summary>
        public ICommand HourDownArrowPressedCommand { get; }

        /// <summary>
        /// Команда нажатия на стрелочку увеличения минут
        /// </summary>
        public ICommand MinuteUpArrowPressedCommand { get; }

        /// <summary>
        /// Команда нажатия на стрелочку уменьшения минут
        /// </summary>
        public ICommand MinuteDownArrowPressedCommand { get; }

        private int hours;

        /// <summary>
        /// часы
        /// </summary>
        public int Hours
        {
            get { return hours; }
            set
            {
                if (value == hours) return;
                hours = value;
                RaisePropertyChanged(nameof(Hours));
            }
        }

        private int minutes;

        /// <summary>
        /// минуты
        /// </summary>
        public int Minutes
        {
            get { return minutes; }
            set
            {
                if (value == minutes) return;
                minutes = value;
                RaisePropertyChanged(nameof(Minutes));
            }
        }

        private HourMinuteDigit currentDigit;

        /// <summary>
        /// Текущая вводимая цифра
        /// </summary>
        public HourMinuteDigit CurrentDigit
        {
            get { return currentDigit; }
            set
            {
                if (value == currentDigit) return;
                currentDigit = value;
                RaisePropertyChanged(nameof(CurrentDigit));
            }
        }

        private void NumberButtonMethod(int digit)
        {
            // Digits outside 0-9 throw, unlike out-of-range time values, which are silently
            // ignored below.
            if (digit < 0 || digit > 9)
                throw new ArgumentOutOfRangeException(nameof(digit));

            if (CurrentDigit == HourMinuteDigit.NotSelected)
                return;

            switch (CurrentDigit)
            {
                case HourMinuteDigit.MinuteSecondDigit:
                    // Replaces only the units of minutes: Minutes 47 and digit 2 give 47/10*10 + 2
                    // = 42. This is the last position, so OnEndDigitEnter then wraps the cycle.
                    Minutes = Minutes / 10 * 10 + digit;

                    CurrentDigit = GetNextDigit(CurrentDigit);
                    OnEndDigitEnter();
                    break;
                case HourMinuteDigit.MinuteFirstDigit:
                    // Tens of minutes above 5 are ignored: Minutes 37 and digit 4 give 4*10 + 7 =
                    // 47, while digit 6 leaves 37 and the position unchanged.
                    if (digit <= 5)
                    {
                        Minutes = digit * 10 + Minutes % 10;

                        CurrentDigit = GetNextDigit(CurrentDigit);
                    }
                    break;
                case HourMinuteDigit.HourSecondDigit:
                    // Replaces the units of hours and accepts only results below 24: Hours 15 and
                    // digit 7 give 17, while Hours 20 and digit 5 give 25, which is rejected.
                    var tmpHour = Hours / 10 * 10 + digit;
                    if (tmpHour < MaxHours)
                    {
                        Hours = tmpHour;
                        CurrentDigit = GetNextDigit(CurrentDigit);
                    }
                    break;
                case HourMinuteDigit.HourFirstDigit:
                    // Only 0, 1 and 2 are accepted as tens of hours; larger digits leave Hours and
                    // the position unchanged.
                    if (digit >= 0 && digit <= 2)
                    {
                        // Keeps the current units: Hours 5 and digit 1 give 15, and Hours 9 and
                        // digit 2 give 29, which is clamped to 20 below.
                        var temp = digit * 10 + Hours % 10;
                        // Если ввести 29 в поле десятков часов у нас получится 20
                        // Поэтому приводим до валидного значения
                        if (temp >= MaxHours)
                            temp = 20;
                        Hours = temp;

                        CurrentDigit = GetNextDigit(CurrentDigit);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private HourMinuteDigit GetNextDigit(HourMinuteDigit digit)
        {
            // Steps to the enum member whose underlying value is one lower, so the typing order
            // follows how HourMinuteDigit is numbered; calling it on NotSelected throws.
            return digit == HourMinuteDigit.NotSelected
                ? throw new InvalidOperationException("No next digit for NotSelected")
                : digit - 1;
        }

        private void OnEndDigitEnter()
        {
            // Wraps back to the tens of hours once the step after the last minute digit reaches
            // NotSelected, so a fifth digit starts over at the first position.
            if (CurrentDigit == HourMinuteDigit.NotSelected)
            {
                CurrentDigit = HourMinuteDigit.HourFirstDigit;
            }
        }

        private void SaveResultMethod()
        {
            Result = Input;
            closeAction.Invoke(Result);
        }
    }
}
