/*
 * Supplies the log and plugin notifications a scanning view model needs, both deferred through
 * Lazy.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public interface IScanViewModelDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        Lazy<IPluginNotifications> PluginNotifications { get; }
    }
}
