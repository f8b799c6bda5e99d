/*
 * Sealed Resource kind for font sizes, passing name and value to the base.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Resources.Theme
{
    public sealed class FontSize : Resource
    {
        public FontSize()
        {
        }

        public FontSize(string name, string value)
            : base(name, value)
        {
        }
    }
}
