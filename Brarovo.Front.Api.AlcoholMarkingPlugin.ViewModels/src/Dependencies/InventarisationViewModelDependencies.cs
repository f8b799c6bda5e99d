/*
 * Bundles the services the inventory view model uses: a log, a barcode helper, database operations
 * for bottling, drafts and common data, config, plugin operations and notifications, a volume
 * checker, scan dependencies and a draft lock watcher. Most entries resolve from the shared
 * container on the first read of Value, but the volume checker and the scan dependencies are built
 * here with new. Each Lazy uses the default thread-safe mode, so its factory runs once even if two
 * threads read it together. A factory exception is cached and rethrown on later reads.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public class InventarisationViewModelDependencies : IInventarisationViewModelDependencies
    {
        public InventarisationViewModelDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            BarcodeHelper = new Lazy<IBarcodeHelper>(() => ContainerService.Instance.Resolve<IBarcodeHelper>());
            OpenForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            StrongAlcoholDataOperations = new Lazy<IStrongAlcoholDataOperations>(() => ContainerService.Instance.Resolve<IStrongAlcoholDataOperations>());
            PluginOperations = new Lazy<Core.IPluginOperations>(() => ContainerService.Instance.Resolve<Core.IPluginOperations>());
            PluginNotifications = new Lazy<Core.IPluginNotifications>(() => ContainerService.Instance.Resolve<Core.IPluginNotifications>());
            // Built with new rather than resolved, so each instance of this class owns a separate
            // checker with its own fresh AlcoholVolumeCheckerDependencies.
            AlcoholVolumeChecker = new Lazy<AlcoholVolumeChecker>(() => new AlcoholVolumeChecker(new AlcoholVolumeCheckerDependencies()));
            // Also created with new, unlike the container lookup in
            // OpenForBottlingViewModelDependencies, so this wrapper object is not the one the
            // container holds for IScanViewModelDependencies.
            ScanViewModelDependencies = new Lazy<IScanViewModelDependencies>(() => new ScanViewModelDependencies());
            InventarisationDraftDbOperations = new Lazy<IInventarisationDraftDbOperations>(() => ContainerService.Instance.Resolve<IInventarisationDraftDbOperations>());
            CommonDbOperations = new Lazy<ICommonDbOperations>(() => ContainerService.Instance.Resolve<ICommonDbOperations>());
            InventarisationDraftLockWatcher = new Lazy<Core.IInventarisationDraftLockWatcher>(() => ContainerService.Instance.Resolve<Core.IInventarisationDraftLockWatcher>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IBarcodeHelper> BarcodeHelper { get; }
        public Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<IStrongAlcoholDataOperations> StrongAlcoholDataOperations { get; }
        public Lazy<Core.IPluginOperations> PluginOperations { get; }
        public Lazy<Core.IPluginNotifications> PluginNotifications { get; }
        public Lazy<AlcoholVolumeChecker> AlcoholVolumeChecker { get; }
        public Lazy<IScanViewModelDependencies> ScanViewModelDependencies { get; }
        public Lazy<IInventarisationDraftDbOperations> InventarisationDraftDbOperations { get; }
        public Lazy<ICommonDbOperations> CommonDbOperations { get; }
        public Lazy<Core.IInventarisationDraftLockWatcher> InventarisationDraftLockWatcher { get; }
    }
}
