/*
 * Extends BaseSettingsAndOperationsDependencies with the services used for light alcohol settings
 * and operations. Each service is wrapped in a Lazy that resolves it from
 * ContainerService.Instance on the first read of Value and returns the same object afterwards. The
 * base constructor runs before any of these wrappers are created.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
	public class LightAlcoholSettingsAndOperationsDependencies : BaseSettingsAndOperationsDependencies, ILightAlcoholSettingsAndOperationsDependencies
	{
		public LightAlcoholSettingsAndOperationsDependencies()
		{
			ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
			DraughtBeerOperations = new Lazy<IDraughtBeerOperations>(() => ContainerService.Instance.Resolve<IDraughtBeerOperations>());
			// The ICommonMarkDbOperations service is exposed here under the name
			// CommonMarkOperations, not the CommonMarkDbOperations name used in
			// ExternalPluginOperationsDependencies.
			CommonMarkOperations = new Lazy<ICommonMarkDbOperations>(() => ContainerService.Instance.Resolve<ICommonMarkDbOperations>());
			// DecimalHelper is requested by its concrete class rather than by an interface, so the
			// container is asked for that class type. Swapping in another implementation means
			// changing this line and the property type.
			DecimalHelper = new Lazy<DecimalHelper>(() => ContainerService.Instance.Resolve<DecimalHelper>());
			ChestnyZnakExchangeManager = new Lazy<IChestnyZnakExchangeManager>(() => ContainerService.Instance.Resolve<IChestnyZnakExchangeManager>());
			CreationBeerEgaisWriteOffActsManager = new Lazy<ICreationBeerEgaisWriteOffActsManager>(() => ContainerService.Instance.Resolve<ICreationBeerEgaisWriteOffActsManager>());
			PackedBeerMarkSaleDbOperations = new Lazy<IPackedBeerMarkSaleDbOperations>(() => ContainerService.Instance.Resolve<IPackedBeerMarkSaleDbOperations>());
		}

		public Lazy<IConfigService> ConfigService { get; }
		public Lazy<IDraughtBeerOperations> DraughtBeerOperations { get; }
		public Lazy<ICommonMarkDbOperations> CommonMarkOperations { get; }
		public Lazy<DecimalHelper> DecimalHelper { get; }
		public Lazy<IChestnyZnakExchangeManager> ChestnyZnakExchangeManager { get; }
		public Lazy<ICreationBeerEgaisWriteOffActsManager> CreationBeerEgaisWriteOffActsManager { get; }
		public Lazy<IPackedBeerMarkSaleDbOperations> PackedBeerMarkSaleDbOperations { get; }
	}
}
