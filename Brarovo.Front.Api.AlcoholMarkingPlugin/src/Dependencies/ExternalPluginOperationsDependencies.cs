/*
 * Collects the services that the plugin's external operations need, each wrapped in a Lazy whose
 * factory asks ContainerService.Instance to resolve it. Nothing is resolved when this object is
 * built. A service is looked up the first time its Value is read, and later reads of that property
 * return the same object. The holder can therefore be constructed before the container has its
 * registrations, as long as no Value is read until they exist.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
	public class ExternalPluginOperationsDependencies : IExternalPluginOperationsDependencies
	{
		/// <summary>
		/// Each factory reads ContainerService.Instance only when it runs, so the container is
		/// first touched when a Value is used, not here. With the default Lazy mode, concurrent
		/// first reads run the factory once, and an exception thrown by Resolve is cached and
		/// rethrown on every later read of that property.
		/// </summary>
		public ExternalPluginOperationsDependencies()
		{
			Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
			ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
			KegTapAndAmountDbOperations = new Lazy<IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());
			OpenForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
			CommonMarkDbOperations = new Lazy<ICommonMarkDbOperations>(() => ContainerService.Instance.Resolve<ICommonMarkDbOperations>());
			ChestnyZnakExchangeManager = new Lazy<IChestnyZnakExchangeManager>(() => ContainerService.Instance.Resolve<IChestnyZnakExchangeManager>());
			CommonDbOperations = new Lazy<ICommonDbOperations>(() => ContainerService.Instance.Resolve<ICommonDbOperations>());
			NomenclatureSynchronizationManager = new Lazy<INomenclatureSynchronizationManager>(() => ContainerService.Instance.Resolve<INomenclatureSynchronizationManager>());
			OrderSaleDataDbOperations = new Lazy<IOrderSaleDataDbOperations>(() => ContainerService.Instance.Resolve<IOrderSaleDataDbOperations>());
			LocalReturnVolumeDbOperations = new Lazy<ILocalReturnVolumeDbOperations>(() => ContainerService.Instance.Resolve<ILocalReturnVolumeDbOperations>());
			CreationBeerEgaisWriteOffActsManager = new Lazy<ICreationBeerEgaisWriteOffActsManager>(() => ContainerService.Instance.Resolve<ICreationBeerEgaisWriteOffActsManager>());
			PackedBeerMarkSaleDbOperations = new Lazy<IPackedBeerMarkSaleDbOperations>(() => ContainerService.Instance.Resolve<IPackedBeerMarkSaleDbOperations>());
			InventarisationDraftDbOperations = new Lazy<IInventarisationDraftDbOperations>(() => ContainerService.Instance.Resolve<IInventarisationDraftDbOperations>());
			PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
		}

		/// <summary>
		/// The properties are get-only and set once in the constructor, so callers cannot swap a
		/// service. Each separate instance of this class holds its own Lazy wrappers and calls
		/// Resolve again on first use.
		/// </summary>
		public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
		public Lazy<IConfigService> ConfigService { get; }
		public Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }
		public Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
		public Lazy<ICommonMarkDbOperations> CommonMarkDbOperations { get; }
		public Lazy<IChestnyZnakExchangeManager> ChestnyZnakExchangeManager { get; }
		public Lazy<ICommonDbOperations> CommonDbOperations { get; }
		public Lazy<INomenclatureSynchronizationManager> NomenclatureSynchronizationManager { get; }
		public Lazy<IOrderSaleDataDbOperations> OrderSaleDataDbOperations { get; }
		public Lazy<ILocalReturnVolumeDbOperations> LocalReturnVolumeDbOperations { get; }
		public Lazy<ICreationBeerEgaisWriteOffActsManager> CreationBeerEgaisWriteOffActsManager { get; }
		public Lazy<IPackedBeerMarkSaleDbOperations> PackedBeerMarkSaleDbOperations { get; }
		public Lazy<IInventarisationDraftDbOperations> InventarisationDraftDbOperations { get; }
		public Lazy<IPluginOperations> PluginOperations { get; }
	}
}
