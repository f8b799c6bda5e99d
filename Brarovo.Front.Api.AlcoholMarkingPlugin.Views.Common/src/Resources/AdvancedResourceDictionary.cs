using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Resources.Theme;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Resources
{
    /// <summary>
    /// Resource dictionary that starts with the entries of the applied theme and hands out a theme
    /// entry as the WPF value it stands for, built once and kept until ResetCache.
    /// </summary>
    public class AdvancedResourceDictionary : ResourceDictionary
    {
        private readonly Cache<Resource, object> cache = new Cache<Resource, object>(ToValue);

        public AdvancedResourceDictionary()
        {
            ThemeManager.CopyTo(this);
        }

        public void ResetCache()
        {
            cache.Invalidate();
        }

        protected override void OnGettingValue(object key, ref object value, out bool canCache)
        {
            base.OnGettingValue(key, ref value, out canCache);

            if (value is Resource resource)
            {
                // Kept as the theme entry, so a reset cache builds the value again.
                value = cache[resource];
                canCache = false;
            }
        }

        private static object ToValue(Resource resource)
        {
            switch (resource)
            {
                case Theme.Brush brush:
                    return new BrushConverter().ConvertFromInvariantString(brush.Value);
                case Theme.FontFamily fontFamily:
                    return new System.Windows.Media.FontFamily(fontFamily.Value);
                case GridSize gridSize:
                    return new GridLengthConverter().ConvertFromInvariantString(gridSize.Value);
                default:
                    // FontSize and Size are numbers of device-independent pixels.
                    return double.Parse(resource.Value, CultureInfo.InvariantCulture);
            }
        }
    }
}
