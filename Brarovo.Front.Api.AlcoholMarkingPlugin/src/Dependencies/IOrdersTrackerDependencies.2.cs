/*
 * Gathers thirteen Lazy services: logging, keg tap and bottling data, config, barcode helper,
 * strong alcohol and draught beer operations, order sale data, local return volumes, window
 * display, strong alcohol data, plugin operations and notifications. Because every member is Lazy,
 * a consumer reaches each service through its Value, so resolution of a service waits until the
 * code path that needs it actually runs.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
	public interface IOrdersTrackerDependencies
	{
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
		Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }
		Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
		Lazy<IConfigService> ConfigService { get; }
		Lazy<IBarcodeHelper> BarcodeHelper { get; }
		Lazy<IStrongAlcoholOperations> StrongAlcoholOperations { get; }
		Lazy<IDraughtBeerOperations> DraughtBeerOperations { get; }
		Lazy<IOrderSaleDataDbOperations> OrderSaleDataDbOperations { get; }
		/// <summary>
		/// Property is named LocalReturnVolumeOperations while its type is
		/// ILocalReturnVolumeDbOperations; implementers must match this exact property name.
		/// </summary>
		Lazy<ILocalReturnVolumeDbOperations> LocalReturnVolumeOperations { get; }
		Lazy<IWindowsShower> WindowsShower { get; }
		Lazy<IStrongAlcoholDataOperations> StrongAlcoholDataOperations { get; }
		Lazy<IPluginOperations> PluginOperations { get; }
		Lazy<IPluginNotifications> Notifications { get; }
	}
}
