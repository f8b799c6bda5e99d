/*
 * Collects fourteen Lazy services: logging, configuration, keg tap, bottling, common mark, common
 * and order sale data, local return volume, packed beer mark sale and inventarisation draft
 * database operations, plus the ChestnyZnak exchange manager, nomenclature synchronization
 * manager, CreationBeerEgaisWriteOffActsManager and plugin operations. Being Lazy, each is
 * resolved on its first Value read rather than when the bundle is built.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
	public interface IExternalPluginOperationsDependencies
	{
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
		Lazy<IConfigService> ConfigService { get; }
		Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }
		Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
		Lazy<ICommonMarkDbOperations> CommonMarkDbOperations { get; }
		Lazy<IChestnyZnakExchangeManager> ChestnyZnakExchangeManager { get; }
		Lazy<ICommonDbOperations> CommonDbOperations { get; }
		Lazy<INomenclatureSynchronizationManager> NomenclatureSynchronizationManager { get; }
		Lazy<IOrderSaleDataDbOperations> OrderSaleDataDbOperations { get; }
		Lazy<ILocalReturnVolumeDbOperations> LocalReturnVolumeDbOperations { get; }
		Lazy<ICreationBeerEgaisWriteOffActsManager> CreationBeerEgaisWriteOffActsManager { get; }
		Lazy<IPackedBeerMarkSaleDbOperations> PackedBeerMarkSaleDbOperations { get; }
		Lazy<IInventarisationDraftDbOperations> InventarisationDraftDbOperations { get; }
		Lazy<IPluginOperations> PluginOperations { get; }
	}
}
