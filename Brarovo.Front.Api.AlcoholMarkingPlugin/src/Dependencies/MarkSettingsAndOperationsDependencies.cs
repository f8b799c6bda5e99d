/*
 * Extends BaseSettingsAndOperationsDependencies with the services that mark settings and
 * operations use. Each service is resolved from ContainerService.Instance through a Lazy the first
 * time its Value is read and is reused afterwards.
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
	public class MarkSettingsAndOperationsDependencies : BaseSettingsAndOperationsDependencies, IMarkSettingsAndOperationsDependencies
	{
		public MarkSettingsAndOperationsDependencies()
		{
			// These wrappers follow the same pattern as
			// LightAlcoholSettingsAndOperationsDependencies, but each class builds its own Lazy
			// objects. The two holders therefore call Resolve separately, even for the same
			// interface.
			ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
			CommonMarkOperations = new Lazy<ICommonMarkDbOperations>(() => ContainerService.Instance.Resolve<ICommonMarkDbOperations>());
			BarcodeHelper = new Lazy<IBarcodeHelper>(() => ContainerService.Instance.Resolve<IBarcodeHelper>());
			ChestnyZnakExchangeManager = new Lazy<IChestnyZnakExchangeManager>(() => ContainerService.Instance.Resolve<IChestnyZnakExchangeManager>());
		}

		public Lazy<IConfigService> ConfigService { get; }
		public Lazy<ICommonMarkDbOperations> CommonMarkOperations { get; }
		public Lazy<IBarcodeHelper> BarcodeHelper { get; }
		public Lazy<IChestnyZnakExchangeManager> ChestnyZnakExchangeManager { get; }
	}
}
