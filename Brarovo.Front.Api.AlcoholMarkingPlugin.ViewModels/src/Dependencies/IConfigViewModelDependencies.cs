/*
 * Groups the config service, plugin log and plugin operations as Lazy wrappers, so a consumer
 * creates each one only when it first reads its Value.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public interface IConfigViewModelDependencies
    {
        Lazy<IConfigService> ConfigService { get; }

        Lazy<ILogAlcoholMarkingPlugin> Log { get; }

        Lazy<IPluginOperations> PluginOperations { get; }
    }
}
