/*
 * Normal visibility mapping only for a null parameter or a boxed true; even the string "True"
 * inverts it.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Converters
{
    internal static class ValueConverterHelper
    {
        internal static bool TrueIsVisible(object parameter)
        {
            return parameter == null || (parameter is bool && (bool) parameter);
        }
    }
}
