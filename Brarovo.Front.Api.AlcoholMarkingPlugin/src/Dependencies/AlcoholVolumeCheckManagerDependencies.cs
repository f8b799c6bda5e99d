/*
 * Gives the alcohol volume check code lazy access to the plugin log, the local config service and
 * plugin operations from the shared ContainerService. Each is resolved only on the first read of
 * its Value.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class AlcoholVolumeCheckManagerDependencies : IAlcoholVolumeCheckManagerDependencies
    {
        public AlcoholVolumeCheckManagerDependencies()
        {
            // As in the other dependency holders, building this object touches no container entry,
            // so it may be created before registrations finish.
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            ConfigService = new Lazy<Core.LocalConfigs.IConfigService>(() => ContainerService.Instance.Resolve<Core.LocalConfigs.IConfigService>());
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<Core.LocalConfigs.IConfigService> ConfigService { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
    }
}
