/*
 * Gathers, as Lazy values, the services an orders tracker uses. These are logging, configuration
 * and a barcode helper, plus database operations for keg taps, open bottles, order sale data and
 * local return volumes. It also supplies strong-alcohol operations and data operations,
 * draught-beer operations, window display, plugin operations and notifications. Each member is
 * Lazy, so a service is created only when its Value is first read, and a code path that never
 * touches one never builds it.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using System;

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

        Lazy<ILocalReturnVolumeDbOperations> LocalReturnVolumeOperations { get; }

        Lazy<IWindowsShower> WindowsShower { get; }

        Lazy<IStrongAlcoholDataOperations> StrongAlcoholDataOperations { get; }

        Lazy<IPluginOperations> PluginOperations { get; }

        Lazy<IPluginNotifications> Notifications { get; }
    }
}
