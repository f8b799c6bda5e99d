/*
 * Sealed Resource kind for font families, passing name and value to the base.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Resources.Theme
{
    public sealed class FontFamily : Resource
    {
        public FontFamily()
        {
        }

        public FontFamily(string name, string value)
            : base(name, value)
        {
        }
    }
}
