/*
 * Runs a value through the converters listed in the binding parameter, each step's output feeding
 * the next, and reverses the list for ConvertBack: steps A then B give B(A(v)) forward and
 * A.ConvertBack(B.ConvertBack(v)) back.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Converters
{
    public sealed class ChainConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each step receives object as its target type and its own stored parameter, not this
            // binding's parameter.
            return ((IEnumerable)parameter).Cast<ValueConverterInfo>().Aggregate(value, (current, converterInfo) => converterInfo.Converter.Convert(current, typeof (object), converterInfo.Parameter, culture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((IEnumerable)parameter).Cast<ValueConverterInfo>().Reverse().Aggregate(value, (current, converterInfo) => converterInfo.Converter.ConvertBack(current, typeof(object), converterInfo.Parameter, culture));
        }
    }
}
