/*
 * Collects ten Lazy services: ChestnyZnak exchange manager, logger, window shower, config,
 * CommonNotifications, strong alcohol operations, order sale data operations,
 * CreationBeerEgaisWriteOffActsManager, plugin operations and notifications. Consumers read each
 * Value to reach the instance, so resolution happens on first use rather than when the bundle is
 * handed over.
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
	public interface ICafeSessionSubscribtionsDependencies
	{
		Lazy<IChestnyZnakExchangeManager> ChestnyZnakExchangeManager { get; }
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
		Lazy<IWindowsShower> WindowsShower { get; }
		Lazy<IConfigService> ConfigService { get; }
		Lazy<CommonNotifications> CommonNotifications { get; }
		Lazy<IStrongAlcoholOperations> StrongAlcoholOperations { get; }
		/// <summary>
		/// Named OrderSaleDataOperations while typed IOrderSaleDataDbOperations; implementers must
		/// use this exact property name.
		/// </summary>
		Lazy<IOrderSaleDataDbOperations> OrderSaleDataOperations { get; }
		Lazy<ICreationBeerEgaisWriteOffActsManager> CreationBeerEgaisWriteOffActsManager { get; }
		Lazy<IPluginOperations> PluginOperations { get; }
		Lazy<IPluginNotifications> Notifications { get; }
	}
}
