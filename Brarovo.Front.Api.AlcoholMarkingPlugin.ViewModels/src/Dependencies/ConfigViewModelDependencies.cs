/*
 * Gathers the config service, plugin log and plugin operations that the config view model needs.
 * Each is a Lazy that resolves from the shared container only on the first read of Value, so
 * constructing this object touches no service, and a missing registration shows up only at first
 * use.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public class ConfigViewModelDependencies : IConfigViewModelDependencies
    {
        public ConfigViewModelDependencies()
        {
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            Log = new Lazy<Core.ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<Core.ILogAlcoholMarkingPlugin>());
            PluginOperations = new Lazy<Core.IPluginOperations>(() => ContainerService.Instance.Resolve<Core.IPluginOperations>());
        }

        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<Core.ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<Core.IPluginOperations> PluginOperations { get; }
    }
}
