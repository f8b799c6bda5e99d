/*
 * Supplies the logger and plugin operations to the order volume validator as Lazy wrappers, so
 * neither is resolved from ContainerService.Instance until its Value is first read, and both
 * registrations must be in place by then.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class StrongAlcoholOrderVolumeValidatorDependencies : IStrongAlcoholOrderVolumeValidatorDependencies
    {
        public StrongAlcoholOrderVolumeValidatorDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
    }
}
