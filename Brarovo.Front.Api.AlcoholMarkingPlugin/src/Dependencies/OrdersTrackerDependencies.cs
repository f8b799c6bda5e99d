/*
 * Collects the services the orders tracker relies on: logging, configuration, database operations
 * for kegs, bottling, order sale data and return volumes, strong alcohol and draught beer
 * operations, barcode handling, windows and notifications. Every member is a Lazy whose factory
 * asks ContainerService.Instance for the service, so building this object does not touch the
 * container. Each lookup happens on the first Value read of that member, and its result is then
 * reused. Registrations therefore need to exist only before the tracker first uses a given
 * service.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class OrdersTrackerDependencies : IOrdersTrackerDependencies
    {
        /// <summary>
        /// All thirteen factories are created here and none is invoked. A Resolve failure therefore
        /// appears at the first Value read of that member rather than in this constructor, and the
        /// Lazy keeps rethrowing it afterwards.
        /// </summary>
        public OrdersTrackerDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(()=> ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            KegTapAndAmountDbOperations = new Lazy<IKegTapAndAmountDbOperations>(()=> ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());
            OpenForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(()=> ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
            ConfigService = new Lazy<IConfigService>(()=> ContainerService.Instance.Resolve<IConfigService>());
            BarcodeHelper = new Lazy<IBarcodeHelper>(()=> ContainerService.Instance.Resolve<IBarcodeHelper>());
            StrongAlcoholOperations = new Lazy<IStrongAlcoholOperations>(()=> ContainerService.Instance.Resolve<IStrongAlcoholOperations>());
            DraughtBeerOperations = new Lazy<IDraughtBeerOperations>(()=> ContainerService.Instance.Resolve<IDraughtBeerOperations>());
            OrderSaleDataDbOperations = new Lazy<IOrderSaleDataDbOperations>(()=> ContainerService.Instance.Resolve<IOrderSaleDataDbOperations>());
            LocalReturnVolumeOperations = new Lazy<ILocalReturnVolumeDbOperations>(()=> ContainerService.Instance.Resolve<ILocalReturnVolumeDbOperations>());
            WindowsShower = new Lazy<IWindowsShower>(()=> ContainerService.Instance.Resolve<IWindowsShower>());
            StrongAlcoholDataOperations = new Lazy<IStrongAlcoholDataOperations>(()=> ContainerService.Instance.Resolve<IStrongAlcoholDataOperations>());
            PluginOperations = new Lazy<IPluginOperations>(()=> ContainerService.Instance.Resolve<IPluginOperations>());
            Notifications = new Lazy<IPluginNotifications>(()=> ContainerService.Instance.Resolve<IPluginNotifications>());
        }
        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }
        public Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<IBarcodeHelper> BarcodeHelper { get; }
        public Lazy<IStrongAlcoholOperations> StrongAlcoholOperations { get; }
        public Lazy<IDraughtBeerOperations> DraughtBeerOperations { get; }
        public Lazy<IOrderSaleDataDbOperations> OrderSaleDataDbOperations { get; }
        /// <summary>
        /// The property name differs from its type: callers reach the
        /// ILocalReturnVolumeDbOperations service through LocalReturnVolumeOperations.
        /// </summary>
        public Lazy<ILocalReturnVolumeDbOperations> LocalReturnVolumeOperations { get; }
        public Lazy<IWindowsShower> WindowsShower { get; }
        public Lazy<IStrongAlcoholDataOperations> StrongAlcoholDataOperations { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
        /// <summary>
        /// Exposes the IPluginNotifications service under the name Notifications.
        /// </summary>
        public Lazy<IPluginNotifications> Notifications { get; }
    }
}
