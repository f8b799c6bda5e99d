/*
 * Collects lazily resolved services for external plugin operations: logging, configuration, the
 * ChestnyZnak exchange manager, nomenclature synchronization, the beer write-off acts manager and
 * plugin operations. It also supplies database operations for keg taps, open bottles, common
 * marks, common data, order sale data, local return volumes, packed beer mark sales and
 * inventarisation drafts. Each Lazy member stays uncreated until its Value is first read.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using System;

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
