/*
 * Provides the default logger for the theme manager; the Lazy wrapper puts off resolving it from
 * the shared container until Log.Value is first read, then returns that same instance.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Dependencies
{
    /// <summary>
    ///     Реализация дефолтных зависимостей (используется при создании ThemeManager)
    /// </summary>
    public class ThemeManagerDependencies : IThemeManagerDependencies
    {
        public ThemeManagerDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        }

        #region IThemeManagerDependencies

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }

        #endregion IThemeManagerDependencies
    }
}
