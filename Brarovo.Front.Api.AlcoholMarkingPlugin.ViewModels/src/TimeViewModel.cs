/*
 * Edits a time of day as separate Hours and Minutes, through arrow buttons or a digit keypad, and
 * reports it through the close callback. Digit entry walks CurrentDigit through the hour tens,
 * hour units, minute tens and minute units, each press overwriting only that digit, and wraps back
 * to the hour tens after the last one. Saving passes Input built from the two fields; closing
 * passes null.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels
{
  public sealed class TimeViewModel : WindowViewModelBase<ITimeViewModel>, ITimeViewModel
  {
    private const int MaxHours = 24;
    private const int MaxMinutes = 60;

    private readonly Action<TimeSpan?> closeAction;
    private int hours;
    private int minutes;
    private HourMinuteDigit currentDigit;

    public TimeViewModel(Action<TimeSpan?> closeAction, TimeSpan defaultValue = default, string title = null)
    {
      this.closeAction = closeAction;
      // TimeSpan.Hours and Minutes are components, so days and seconds are dropped: 1.02:30:45
      // becomes 02:30.
      Input = defaultValue;
      Title = title ?? UIResources.Input;
      CurrentDigit = HourMinuteDigit.HourFirst;

      SaveResultCommand = new Command(SaveResultMethod);
      CloseCommand = new Command(() => closeAction(default));
      NumberButtonCommand = new Command<int>(NumberButtonMethod);
      // The arrows stop at 23 and 59 and at 0 instead of wrapping around.
      HourUpArrowPressedCommand = new Command(() =>
      {
        if (Hours == MaxHours - 1)
        {
          return;
        }

        ++Hours;
      });
      HourDownArrowPressedCommand = new Command(() =>
      {
        if (Hours == 0)
        {
          return;
        }

        --Hours;
      });
      MinuteUpArrowPressedCommand = new Command(() =>
      {
        if (Minutes == MaxMinutes - 1)
        {
          return;
        }

        ++Minutes;
      });
      MinuteDownArrowPressedCommand = new Command(() =>
      {
        if (Minutes == 0)
        {
          return;
        }

        --Minutes;
      });
    }

    public override string Title { get; set; }

    public TimeSpan Input
    {
      get => new TimeSpan(Hours, Minutes, 0);
      set
      {
        Hours = value.Hours;
        Minutes = value.Minutes;
      }
    }

    private TimeSpan? Result { get; set; }

    public ICommand SaveResultCommand { get; }

    public ICommand CloseCommand { get; }

    public Command<int> NumberButtonCommand { get; }

    public ICommand HourUpArrowPressedCommand { get; }

    public ICommand HourDownArrowPressedCommand { get; }

    public ICommand MinuteUpArrowPressedCommand { get; }

    public ICommand MinuteDownArrowPressedCommand { get; }

    public int Hours
    {
      get => hours;
      set
      {
        if (value == hours)
        {
          return;
        }
        hours = value;
        RaisePropertyChanged(nameof(Hours));
      }
    }

    public int Minutes
    {
      get => minutes;
      set
      {
        if (value == minutes)
        {
          return;
        }
        minutes = value;
        RaisePropertyChanged(nameof(Minutes));
      }
    }

    public HourMinuteDigit CurrentDigit
    {
      get => currentDigit;
      set
      {
        if (value == currentDigit)
        {
          return;
        }
        currentDigit = value;
        RaisePropertyChanged(nameof(CurrentDigit));
      }
    }

    private void NumberButtonMethod(int digit)
    {
      if (digit < 0 || digit > 9)
      {
        // Only single digits 0–9 are valid keypad input; anything else throws.
        throw new ArgumentOutOfRangeException(nameof(digit));
      }

      if (CurrentDigit == HourMinuteDigit.NotSelected)
      {
        return;
      }

      switch (CurrentDigit)
      {
        case HourMinuteDigit.MinuteSecond:
          // Keeps the tens and replaces the units, so 37 with 5 gives 35; the position then steps
          // on and wraps to the hour tens.
          Minutes = Minutes / 10 * 10 + digit;
          CurrentDigit = GetNextDigit(CurrentDigit);
          OnEndDigitEnter();
          break;
        case HourMinuteDigit.MinuteFirst:
          // Tens above 5 are ignored and the position stays, so minutes never exceed 59.
          if (digit <= 5)
          {
            Minutes = digit * 10 + Minutes % 10;
            CurrentDigit = GetNextDigit(CurrentDigit);
          }
          break;
        case HourMinuteDigit.HourSecond:
          var newValue = Hours / 10 * 10 + digit;
          // A units digit that makes 24 or more is ignored and the position stays: with Hours 20,
          // pressing 5 changes nothing.
          if (newValue < MaxHours)
          {
            Hours = newValue;
            CurrentDigit = GetNextDigit(CurrentDigit);
          }
          break;
        case HourMinuteDigit.HourFirst:
          // Only 0–2 are taken as hour tens; if the kept units then make 24 or more, the hour
          // drops to 20, e.g. Hours 15 with 2 gives 20, not 25.
          if (digit >= 0 && digit <= 2)
          {
            var val = digit * 10 + Hours % 10;
            if (val >= MaxHours)
            {
              val = 20;
            }
            Hours = val;
            CurrentDigit = GetNextDigit(CurrentDigit);
          }
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private HourMinuteDigit GetNextDigit(HourMinuteDigit digit)
    {
      if (digit == HourMinuteDigit.NotSelected)
      {
        throw new InvalidOperationException("No next digit for NotSelected");
      }

      // Steps to the enum member one below the current value; the entry order depends on how
      // HourMinuteDigit numbers its members, and OnEndDigitEnter expects NotSelected to follow the
      // minute units.
      return (HourMinuteDigit) (digit - 1);
    }

    private void OnEndDigitEnter()
    {
      if (CurrentDigit == HourMinuteDigit.NotSelected)
      {
        CurrentDigit = HourMinuteDigit.HourFirst;
      }
    }

    private void SaveResultMethod()
    {
      Result = Input;
      closeAction(Result);
    }
  }
}
