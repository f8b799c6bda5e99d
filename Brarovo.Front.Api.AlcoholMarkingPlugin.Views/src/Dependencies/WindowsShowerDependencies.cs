/*
 * Supplies the window shower's logger from the shared container without resolving it at
 * construction.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Dependencies {
    public class WindowsShowerDependencies : IWindowsShowerDependencies {
        public WindowsShowerDependencies() {
            // The container lookup runs only when Log.Value is first read.
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
