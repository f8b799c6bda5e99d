/*
 * Scales a width for layout: values above 1920 become 1920, exactly 800 is scaled by 0.9 and
 * others by 0.8, so 1280 gives 1024; a null value yields null.
 */
using System;
using System.Windows.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Converters
{
    public class MonitorScreenWidthConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (double?)value > 1920 ? 1920
                :(double?)value==800? (double?)value*0.9  : (double?)value*0.8;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
