/*
 * Turns a bound bool into a localized yes or no string for display, one way only; converting back
 * throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Converters
{
    [ValueConversion(typeof(bool), typeof(string))]
    public sealed class BoolToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or unset source passes on as UnsetValue so the binding falls back; any other
            // non-bool value throws on the cast.
            return value == null || value.Equals(DependencyProperty.UnsetValue)
                ? DependencyProperty.UnsetValue
                : !(bool) value ? UIResources.No : UIResources.Yes;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
