using System;
using System.Collections;
using System.Windows;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Dependencies;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Resources.Theme
{
    /// <summary>
    /// Holds the theme applied by name: the dictionary Resources/Theme/{name}.xaml of this assembly,
    /// whose entries AdvancedResourceDictionary takes in when it is created.
    /// </summary>
    public static class ThemeManager
    {
        private static readonly IThemeManagerDependencies Deps = new ThemeManagerDependencies();

        internal static ResourceDictionary Current { get; private set; }

        /// <summary>
        /// A theme that cannot be loaded is logged and leaves no theme applied.
        /// </summary>
        public static void ApplyTheme(string themeName)
        {
            try
            {
                var assemblyName = typeof(ThemeManager).Assembly.GetName().Name;
                Current = (ResourceDictionary)Application.LoadComponent(
                    new Uri($"/{assemblyName};component/Resources/Theme/{themeName}.xaml", UriKind.Relative));
            }
            catch (Exception e)
            {
                Current = null;
                Deps.Log.Value.Error($"Could not apply theme '{themeName}'.", e);
            }
        }

        public static void Clear()
        {
            Current = null;
        }

        internal static void CopyTo(ResourceDictionary dictionary)
        {
            if (Current == null)
            {
                return;
            }

            foreach (DictionaryEntry entry in Current)
            {
                dictionary[entry.Key] = entry.Value;
            }
        }
    }
}
