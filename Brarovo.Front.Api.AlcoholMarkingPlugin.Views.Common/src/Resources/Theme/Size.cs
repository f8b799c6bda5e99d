/*
 * Sealed Resource kind for sizes, passing name and value to the base.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Resources.Theme
{
    public sealed class Size : Resource
    {
        public Size()
        {
        }

        public Size(string name, string value)
            : base(name, value)
        {
        }
    }
}
