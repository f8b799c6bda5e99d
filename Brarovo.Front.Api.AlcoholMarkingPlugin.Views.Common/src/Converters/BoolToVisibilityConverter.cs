/*
 * Maps a bool to Visibility and back, and flips the mapping when the converter parameter is
 * anything other than null or a boxed true; Convert never produces Hidden, only Visible, Collapsed
 * or UnsetValue.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public sealed class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Example: value true with no parameter gives Visible; value true with parameter false
            // gives Collapsed.
            return value == null || value.Equals(DependencyProperty.UnsetValue)
                ? DependencyProperty.UnsetValue
                : ValueConverterHelper.TrueIsVisible(parameter)
                    ? (bool) value ? Visibility.Visible : Visibility.Collapsed
                    : (bool) value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns a bool, not a Visibility; Hidden and any non-Visibility value come back as
            // false in both modes.
            return value == null || value.Equals(DependencyProperty.UnsetValue)
                ? DependencyProperty.UnsetValue
                : ValueConverterHelper.TrueIsVisible(parameter)
                    ? value is Visibility && (Visibility) value == Visibility.Visible
                    : value is Visibility && (Visibility) value == Visibility.Collapsed;
        }
    }
}
