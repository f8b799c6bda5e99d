/*
 * Supplies cafe session subscription code with ten lazily resolved services. These range from the
 * Chestny Znak exchange manager and the beer EGAIS write-off act creator to order sale data
 * storage and notifications. Nothing is resolved in the constructor. Each property resolves from
 * ContainerService.Instance on its first Value read and returns that same instance afterwards. As
 * a result, the subscription code only resolves, and can only fail on, the services it actually
 * touches.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class CafeSessionSubscribtionsDependencies : ICafeSessionSubscribtionsDependencies
    {
        public CafeSessionSubscribtionsDependencies()
        {
            ChestnyZnakExchangeManager = new Lazy<IChestnyZnakExchangeManager>(() => ContainerService.Instance.Resolve<IChestnyZnakExchangeManager>());
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            WindowsShower = new Lazy<IWindowsShower>(() => ContainerService.Instance.Resolve<IWindowsShower>());
            ConfigService = new Lazy<Core.LocalConfigs.IConfigService>(() => ContainerService.Instance.Resolve<Core.LocalConfigs.IConfigService>());
            // CommonNotifications is requested by its concrete type, while Notifications below
            // goes through the IPluginNotifications interface. The two are asked for as different
            // types.
            CommonNotifications = new Lazy<CommonNotifications>(() => ContainerService.Instance.Resolve<CommonNotifications>());
            StrongAlcoholOperations = new Lazy<IStrongAlcoholOperations>(() => ContainerService.Instance.Resolve<IStrongAlcoholOperations>());
            // The OrderSaleDataOperations property holds the IOrderSaleDataDbOperations service;
            // its name drops the Db part of the interface name.
            OrderSaleDataOperations = new Lazy<IOrderSaleDataDbOperations>(() => ContainerService.Instance.Resolve<IOrderSaleDataDbOperations>());
            CreationBeerEgaisWriteOffActsManager = new Lazy<ICreationBeerEgaisWriteOffActsManager>(() => ContainerService.Instance.Resolve<ICreationBeerEgaisWriteOffActsManager>());
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
            Notifications = new Lazy<IPluginNotifications>(() => ContainerService.Instance.Resolve<IPluginNotifications>());
        }

        /// <summary>
        /// All ten properties are get-only and assigned once in the constructor, so callers share
        /// these Lazy wrappers for the object's lifetime.
        /// </summary>
        public Lazy<IChestnyZnakExchangeManager> ChestnyZnakExchangeManager { get; }
        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IWindowsShower> WindowsShower { get; }
        public Lazy<Core.LocalConfigs.IConfigService> ConfigService { get; }
        public Lazy<CommonNotifications> CommonNotifications { get; }
        public Lazy<IStrongAlcoholOperations> StrongAlcoholOperations { get; }
        public Lazy<IOrderSaleDataDbOperations> OrderSaleDataOperations { get; }
        public Lazy<ICreationBeerEgaisWriteOffActsManager> CreationBeerEgaisWriteOffActsManager { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
        public Lazy<IPluginNotifications> Notifications { get; }
    }
}
