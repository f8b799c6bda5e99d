/*
 * Supplies the plugin settings view model with a config service, plugin operations and a nested
 * ConfigViewModelDependencies. The nested set is created with new on first read and holds its own
 * Lazy wrappers, so it looks up its config service and plugin operations in the container again
 * instead of reusing the ones here.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public class PluginSettingsViewModelDependencies : IPluginSettingsViewModelDependencies
    {
        public PluginSettingsViewModelDependencies()
        {
            ConfigViewModelDependencies = new Lazy<IConfigViewModelDependencies>(() => new ConfigViewModelDependencies());
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
        }

        public Lazy<IConfigViewModelDependencies> ConfigViewModelDependencies { get; }
        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
    }
}
