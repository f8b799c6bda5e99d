/*
 * Runs numeric keypad entry, keeping a decimal value (Input) and its displayed text (InputText) in
 * step, with a comma as the decimal separator. Text typed through InputText goes through
 * ApplyTypedText, where the first edit may replace the shown default and the text is parsed,
 * clamped to the optional Min/Max and normalized, with Input following it. Setting Input directly
 * clamps it and rewrites the text. Save is enabled only while the text is non-empty, and the close
 * callback receives the value or null.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Commands;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels
{
  public sealed class NumpadViewModel : WindowViewModelBase<INumpadViewModel>, INumpadViewModel
  {
    private const char DecimalSeparator = ',';

    private readonly ConditionalCommand saveChangesCommand;
    private decimal input;
    private bool allowDecimalPlaces;
    private string inputText = string.Empty;
    private bool isDefaultValueShown = true;

    public NumpadViewModel(Action<decimal?> closeAction, bool allowDecimalPlaces = true,
      decimal defaultValue = 0, string title = null,
      string message = null, Action deleteAction = null,
      decimal? min = null, decimal? max = null)
    {
      if (min.HasValue && max.HasValue && min.Value > max.Value)
      {
        throw new ArgumentException("Min value cannot be greater than Max value.", nameof(min));
      }

      CloseAction = closeAction;
      AllowDecimalPlaces = allowDecimalPlaces;
      Min = min;
      Max = max;

      // The command must exist before Input is assigned, because SetInputText calls its
      // RaiseCanExecuteChanged; Min and Max are set first for the same reason, so the default is
      // clamped.
      saveChangesCommand = new ConditionalCommand(SaveChanges, () => HasInput);
      SaveChangesCommand = saveChangesCommand;
      Input = Clamp(defaultValue, min, max);
      Title = title ?? UIResources.Input;
      Message = message;

      CloseCommand = new Command(() => closeAction(default));
      if (deleteAction != null)
      {
        DeleteCommand = new Command(deleteAction);
      }
    }

    public Action<decimal?> CloseAction { get; set; }

    public sealed override string Title { get; set; }

    public bool AllowDecimalPlaces
    {
      get => allowDecimalPlaces;
      set
      {
        if (allowDecimalPlaces == value)
        {
          return;
        }

        allowDecimalPlaces = value;
        RaisePropertyChanged(nameof(AllowDecimalPlaces));
      }
    }

    public decimal? Result { get; set; }

    public string Message { get; set; }

    public decimal? Min { get; }

    public decimal? Max { get; }

    public decimal Input
    {
      get => input;
      set
      {
        decimal clamped = Clamp(value, Min, Max);
        SetInputText(Format(clamped));

        // A clamped value that equals the stored one is still announced, so a binding that pushed
        // an out-of-range number is refreshed: with Max 10 and Input 10, setting 15 notifies and
        // the view shows 10 again.
        if (clamped == input && value == clamped)
        {
          return;
        }

        input = clamped;
        RaisePropertyChanged(nameof(Input));
      }
    }

    public string InputText
    {
      get => inputText;
      set => ApplyTypedText(value ?? string.Empty);
    }

    public bool HasInput => inputText.Length > 0;

    public ICommand SaveChangesCommand { get; }

    public ICommand CloseCommand { get; }

    public ICommand DeleteCommand { get; }

    internal static decimal Clamp(decimal value, decimal? min, decimal? max)
    {
      if (min.HasValue && value < min.Value)
      {
        return min.Value;
      }

      if (max.HasValue && value > max.Value)
      {
        return max.Value;
      }

      return value;
    }

    private void ApplyTypedText(string text)
    {
      if (text == inputText)
      {
        return;
      }

      // Only the first edit after construction may replace the default text; later edits are taken
      // as typed.
      if (isDefaultValueShown)
      {
        isDefaultValueShown = false;
        text = ReplaceDefaultValue(inputText, text);
      }

      if (text.Length == 0)
      {
        SetInputText(string.Empty);
        return;
      }

      // Unparsable text is dropped: re-raising InputText makes the view read back the previous
      // text, and Input is left untouched.
      if (!TryParse(text, out decimal typedValue))
      {
        RaisePropertyChanged(nameof(InputText));
        return;
      }

      decimal clamped = Clamp(typedValue, Min, Max);
      string resultText;
      // Text that parses and needs no clamping is kept as typed, so an unfinished entry such as
      // "5," stays visible; otherwise it is rewritten, e.g. "007" becomes "7".
      if (clamped != typedValue || HasRedundantLeadingZeros(text))
      {
        resultText = Format(clamped);
      }
      else
      {
        resultText = text;
      }

      SetInputText(resultText);

      if (input != clamped)
      {
        input = clamped;
        RaisePropertyChanged(nameof(Input));
      }

      // If the rewritten text equals the old text, SetInputText raises nothing, so this
      // notification refreshes a view still showing what was typed, e.g. old "10", Max 10, typed
      // "15".
      if (resultText != text)
      {
        RaisePropertyChanged(nameof(InputText));
      }
    }

    /// <summary>
    /// Decides whether a keystroke on the untouched default starts a new number: with default "12",
    /// typed "123" becomes "3", but "12,5" and "120" are kept because the added part starts with
    /// ',' or '0'. Deletions and text that neither starts nor ends with the default pass through.
    /// </summary>
    internal static string ReplaceDefaultValue(string defaultText, string typedText)
    {
      if (typedText.Length <= defaultText.Length || defaultText.Length == 0)
      {
        return typedText;
      }

      string tail;
      if (typedText.StartsWith(defaultText, StringComparison.Ordinal))
      {
        tail = typedText.Substring(defaultText.Length);
      }
      else if (typedText.EndsWith(defaultText, StringComparison.Ordinal))
      {
        tail = typedText.Substring(0, typedText.Length - defaultText.Length);
      }
      else
      {
        return typedText;
      }

      if (tail[0] == '0' || tail[0] == DecimalSeparator)
      {
        return typedText;
      }

      return tail;
    }

    private void SetInputText(string text)
    {
      if (text == inputText)
      {
        return;
      }

      bool wasHasInput = HasInput;
      inputText = text;
      RaisePropertyChanged(nameof(InputText));

      if (wasHasInput != HasInput)
      {
        RaisePropertyChanged(nameof(HasInput));
        saveChangesCommand.RaiseCanExecuteChanged();
      }
    }

    internal static bool TryParse(string text, out decimal value)
    {
      // Only a decimal point is allowed, so signs, spaces and thousands separators fail; both ','
      // and '.' work as the separator because commas are swapped first.
      return decimal.TryParse(text.Replace(DecimalSeparator, '.'),
        NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value);
    }

    internal static string Format(decimal value)
    {
      // Prints up to 28 fractional digits with no trailing zeros and at least one integer digit,
      // e.g. 2.50 gives "2,5" and 0.5 gives "0,5".
      return value.ToString("0.############################", CultureInfo.InvariantCulture)
        .Replace('.', DecimalSeparator);
    }

    private static bool HasRedundantLeadingZeros(string text)
    {
      int separatorIndex = text.IndexOf(DecimalSeparator);
      int integerLength = separatorIndex >= 0 ? separatorIndex : text.Length;
      return integerLength > 1 && text[0] == '0';
    }

    private void SaveChanges()
    {
      if (!HasInput)
      {
        return;
      }

      Result = Input;
      CloseAction(Result);
    }
  }
}
