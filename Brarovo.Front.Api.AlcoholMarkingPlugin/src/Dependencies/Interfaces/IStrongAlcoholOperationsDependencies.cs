/*
 * Groups the services strong alcohol operations draw on, each behind Lazy so it is built only on
 * the first read of its Value: logging, barcode help, open-for-bottling and order sale storage,
 * configuration, Utm exchange, window display, plugin operations and the extended keyboard.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Interfaces;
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
        /// <summary>
        /// Unlike IKeyboardInputProvider, this keyboard takes an enableBarcode flag and optional
        /// button captions.
        /// </summary>
        Lazy<IExtendedKeyboardProvider> ExtendedKeyboardProvider { get; }
        Lazy<IOrderSaleDataDbOperations> OrderSaleDataDbOperations { get; }
    }
}
