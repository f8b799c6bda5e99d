/*
 * Mirror of BoolToVisibilityConverter: true collapses and false shows, and a parameter other than
 * null or a boxed true flips that back. Converting back yields a bool, treating Hidden and
 * non-Visibility values as false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public sealed class InverseBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Example: value true with no parameter gives Collapsed; with parameter false it gives
            // Visible.
            return value == null || value.Equals(DependencyProperty.UnsetValue)
                ? DependencyProperty.UnsetValue
                : ValueConverterHelper.TrueIsVisible(parameter)
                    ? (bool)value ? Visibility.Collapsed : Visibility.Visible
                    : (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or unset input stays UnsetValue in both directions.
            return value == null || value.Equals(DependencyProperty.UnsetValue)
                ? DependencyProperty.UnsetValue
                : ValueConverterHelper.TrueIsVisible(parameter)
                    ? value is Visibility && (Visibility)value == Visibility.Collapsed
                    : value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }
}
