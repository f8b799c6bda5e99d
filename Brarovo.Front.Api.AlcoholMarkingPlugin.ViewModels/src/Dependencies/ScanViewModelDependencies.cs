/*
 * Gives scan view models a plugin log and notifications, both resolved from the shared container
 * on the first read of Value. The inventory and bottling dependency sets both expose this type,
 * one creating it directly and the other resolving it from the container.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public class ScanViewModelDependencies : IScanViewModelDependencies
    {
        public ScanViewModelDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            PluginNotifications = new Lazy<Core.IPluginNotifications>(() => ContainerService.Instance.Resolve<Core.IPluginNotifications>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<Core.IPluginNotifications> PluginNotifications { get; }
    }
}
