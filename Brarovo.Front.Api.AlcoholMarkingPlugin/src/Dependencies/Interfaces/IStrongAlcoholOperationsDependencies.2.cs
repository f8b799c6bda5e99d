/*
 * Supplies nine Lazy services: logger, barcode helper, bottling database operations, config,
 * IUtmExchangeManager, window shower, plugin operations, extended keyboard provider and order sale
 * data database operations. The keyboard member is the IExtendedKeyboardProvider whose
 * ShowExtendedKeyboard returns the entered string.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
	public interface IStrongAlcoholOperationsDependencies
	{
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
		Lazy<IBarcodeHelper> BarcodeHelper { get; }
		Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
		Lazy<IConfigService> ConfigService { get; }
		Lazy<IUtmExchangeManager> UtmExchangeManager { get; }
		Lazy<IWindowsShower> WindowsShower { get; }
		Lazy<IPluginOperations> PluginOperations { get; }
		Lazy<IExtendedKeyboardProvider> ExtendedKeyboardProvider { get; }
		Lazy<IOrderSaleDataDbOperations> OrderSaleDataDbOperations { get; }
	}
}
