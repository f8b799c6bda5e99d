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
    public class BraratroPluginWindow : Window, IComponentConnector
    {
        private bool _contentLoaded;

        public new AdvancedResourceDictionary Resources => (AdvancedResourceDictionary)base.Resources;

        public BraratroPluginWindow()
        {
            ThemeManager.ApplyTheme("DefaultTheme.Dark");
            InitializeComponent();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            Resources.ResetCache();
            ThemeManager.Clear();
        }

        #region Window generated code

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "8.0.8.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            var resourceLocater = new Uri("/Brarovo.Front.Api.AlcoholMarkingPlugin.Views;component/iikopluginwindow.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "8.0.8.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            _contentLoaded = true;
        }

        #endregion
    }
}
