/*
 * Sealed Resource kind for grid sizes, passing name and value to the base.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Resources.Theme
{
    public sealed class GridSize : Resource
    {
        public GridSize()
        {
        }

        public GridSize(string name, string value)
            : base(name, value)
        {
        }
    }
}
