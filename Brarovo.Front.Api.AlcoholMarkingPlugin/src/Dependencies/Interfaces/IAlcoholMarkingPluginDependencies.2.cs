/*
 * Collects nine Lazy services: logger, config, strong alcohol sale-by-time manager and strong
 * alcohol operations, window shower, nomenclature synchronization manager, CommonNotifications,
 * plugin operations and inventarisation draft database operations. Each instance is reached
 * through its Value, so a service is resolved only when the consuming code first reads it.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
	public interface IAlcoholMarkingPluginDependencies
	{
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
		Lazy<IConfigService> ConfigService { get; }
		Lazy<IStrongAlcoholSaleByTimeManager> StrongAlcoholSaleByTimeManager { get; }
		Lazy<IStrongAlcoholOperations> StrongAlcoholOperations { get; }
		Lazy<IWindowsShower> WindowsShower { get; }
		Lazy<INomenclatureSynchronizationManager> NomenclatureSynchronizationManager { get; }
		Lazy<CommonNotifications> CommonNotifications { get; }
		Lazy<IPluginOperations> PluginOperations { get; }
		Lazy<IInventarisationDraftDbOperations> InventarisationDraftDbOperations { get; }
	}
}
