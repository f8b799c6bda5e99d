/*
 * Bundles config service and plugin operations with the whole config view model bundle, which
 * again exposes a config service and plugin operations through Lazy.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public interface IPluginSettingsViewModelDependencies
    {
        Lazy<IConfigService> ConfigService { get; }
        
        Lazy<IPluginOperations> PluginOperations { get; }
        
        Lazy<IConfigViewModelDependencies> ConfigViewModelDependencies { get; }
    }
}
