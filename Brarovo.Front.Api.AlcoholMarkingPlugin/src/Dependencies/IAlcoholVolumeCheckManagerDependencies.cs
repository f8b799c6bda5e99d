/*
 * Bundles a lazily created logger, configuration service and plugin operations; Lazy builds each
 * one only when its Value is first read.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public interface IAlcoholVolumeCheckManagerDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }

        Lazy<IConfigService> ConfigService { get; }

        Lazy<IPluginOperations> PluginOperations { get; }
    }
}
