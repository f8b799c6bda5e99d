/*
 * Turns a screen width into a dialog width of half the screen, clamped to 600–1200, and any value
 * that is not a double gives 600. For example, 1920 gives 960, 1000 gives 600 and 3000 gives 1200.
 * Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Converters
{
    public class DialogWidthConverter : IValueConverter
    {
        private const double MinWidth = 600d;
        private const double MaxWidth = 1200d;
        private const double ScreenWidthFraction = 0.5;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is double screenWidth))
            {
                return MinWidth;
            }

            return Math.Min(MaxWidth, Math.Max(MinWidth, screenWidth * ScreenWidthFraction));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
