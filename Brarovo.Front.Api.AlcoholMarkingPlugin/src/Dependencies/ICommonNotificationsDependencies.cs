/*
 * Supplies the configuration service and plugin operations as Lazy values, so neither is created
 * until its Value is first read.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public interface ICommonNotificationsDependencies
    {
        Lazy<IConfigService> ConfigService { get; }

        Lazy<IPluginOperations> PluginOperations { get; }
    }
}
