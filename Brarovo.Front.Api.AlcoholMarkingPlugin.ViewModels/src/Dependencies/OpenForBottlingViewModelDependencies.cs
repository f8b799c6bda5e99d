/*
 * Collects the services the open for bottling view model uses, among them the UTM exchange manager
 * and the scan dependencies. Every entry is resolved from the shared container on the first read
 * of its Value, so construction is cheap and a missing registration appears only when that
 * dependency is first used. Resolved values are cached for each instance of this class.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public class OpenForBottlingViewModelDependencies : IOpenForBottlingViewModelDependencies
    {
        public OpenForBottlingViewModelDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            BarcodeHelper = new Lazy<IBarcodeHelper>(() => ContainerService.Instance.Resolve<IBarcodeHelper>());
            OpenForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            // Resolved lazily like the rest, so the UTM exchange manager is looked up only when
            // the view model first reads Value.
            UtmExchangeManager = new Lazy<IUtmExchangeManager>(() => ContainerService.Instance.Resolve<IUtmExchangeManager>());
            PluginOperations = new Lazy<Core.IPluginOperations>(() => ContainerService.Instance.Resolve<Core.IPluginOperations>());
            PluginNotifications = new Lazy<Core.IPluginNotifications>(() => ContainerService.Instance.Resolve<Core.IPluginNotifications>());
            StrongAlcoholDataOperations = new Lazy<IStrongAlcoholDataOperations>(() => ContainerService.Instance.Resolve<IStrongAlcoholDataOperations>());
            // Unlike InventarisationViewModelDependencies, which creates its own
            // ScanViewModelDependencies, this takes whatever the container has registered for
            // IScanViewModelDependencies, so a change to that registration reaches this view model
            // but not the inventory one.
            ScanViewModelDependencies = new Lazy<IScanViewModelDependencies>(() => ContainerService.Instance.Resolve<IScanViewModelDependencies>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IBarcodeHelper> BarcodeHelper { get; }
        public Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<IUtmExchangeManager> UtmExchangeManager { get; }
        public Lazy<Core.IPluginOperations> PluginOperations { get; }
        public Lazy<Core.IPluginNotifications> PluginNotifications { get; }
        public Lazy<IStrongAlcoholDataOperations> StrongAlcoholDataOperations { get; }
        public Lazy<IScanViewModelDependencies> ScanViewModelDependencies { get; }
    }
}
