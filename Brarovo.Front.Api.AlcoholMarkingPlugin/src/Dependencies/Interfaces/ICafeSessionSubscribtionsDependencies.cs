/*
 * Holds lazily resolved services for the cafe-session subscription code: the ChestnyZnak exchange
 * manager, logging, window display and configuration. It also supplies common notifications,
 * strong-alcohol operations, order sale data operations, the beer write-off acts manager, plugin
 * operations and plugin notifications. CommonNotifications is the concrete class while
 * Notifications is the IPluginNotifications interface, so the two members have different types.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using System;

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

        Lazy<IOrderSaleDataDbOperations> OrderSaleDataOperations { get; }

        Lazy<ICreationBeerEgaisWriteOffActsManager> CreationBeerEgaisWriteOffActsManager { get; }

        Lazy<IPluginOperations> PluginOperations { get; }

        Lazy<IPluginNotifications> Notifications { get; }

    }
}
