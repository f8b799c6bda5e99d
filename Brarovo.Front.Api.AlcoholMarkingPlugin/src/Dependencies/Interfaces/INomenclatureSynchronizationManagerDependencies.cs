/*
 * Supplies lazily resolved logging, common and keg-tap database operations, configuration, plugin
 * operations, plugin notifications, plugin services and a nomenclature service. Each member defers
 * building its service until its Value is first read.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
    public interface INomenclatureSynchronizationManagerDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }

        Lazy<ICommonDbOperations> CommonDbOperations { get; }

        Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }

        Lazy<IConfigService> ConfigService { get; }

        Lazy<IPluginOperations> PluginOperations { get; }

        Lazy<IPluginNotifications> PluginNotifications { get; }

        Lazy<IPluginServices> PluginServices { get; }

        Lazy<INomenclatureService> NomenclatureService { get; }
    }
}
