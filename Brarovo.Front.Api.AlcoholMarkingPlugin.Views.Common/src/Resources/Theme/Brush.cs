/*
 * Sealed Resource kind for brushes, passing name and value to the base.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Resources.Theme
{
    public sealed class Brush : Resource
    {
        public Brush()
        {
        }

        public Brush(string name, string value)
            : base(name, value)
        {
        }
    }
}
