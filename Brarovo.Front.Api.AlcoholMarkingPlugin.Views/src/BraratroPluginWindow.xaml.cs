/*
 * Plugin window that applies the dark default theme before its content loads and, once closed,
 * resets its resource cache and clears the theme manager.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Resources;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Resources.Theme;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views
{
    public partial class BraratroPluginWindow : Window
    {
        /// <summary>
        /// Throws InvalidCastException if the base resources are not an AdvancedResourceDictionary.
        /// </summary>
        public new AdvancedResourceDictionary Resources => (AdvancedResourceDictionary)base.Resources;

        public BraratroPluginWindow()
        {
            // The theme is applied before InitializeComponent so it is in place when the window's
            // content loads.
            ThemeManager.ApplyTheme("DefaultTheme.Dark");
            InitializeComponent();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Cleanup runs after base.OnClosed, so Closed event handlers still see the cached
            // resources.
            Resources.ResetCache();
            ThemeManager.Clear();
        }
    }
}
