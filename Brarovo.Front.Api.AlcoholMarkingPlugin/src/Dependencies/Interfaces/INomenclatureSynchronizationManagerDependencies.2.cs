/*
 * Supplies eight Lazy services: logger, common and keg tap database operations, config, plugin
 * operations, plugin notifications, plugin services and the nomenclature service. Consumers reach
 * each one through its Value, which defers resolution until first use.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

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
