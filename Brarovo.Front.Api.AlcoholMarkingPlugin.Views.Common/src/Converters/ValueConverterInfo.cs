/*
 * One chain step: a converter and the parameter handed to it.
 */
using System.Windows.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Converters
{
    public sealed class ValueConverterInfo
    {
        public IValueConverter Converter { get; set; }
        public object Parameter { get; set; }
    }
}
