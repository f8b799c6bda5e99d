/*
 * Lists the twelve services an inventarisation view model draws on, each behind Lazy: logging,
 * barcode handling, config, plugin operations and notifications, volume checking, a draft lock
 * watcher, and data operations for open-for-bottling, strong alcohol, drafts and common data.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public interface IInventarisationViewModelDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        Lazy<IBarcodeHelper> BarcodeHelper { get; }
        Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
        Lazy<IConfigService> ConfigService { get; }
        Lazy<IStrongAlcoholDataOperations> StrongAlcoholDataOperations { get; }
        Lazy<IPluginOperations> PluginOperations { get; }
        Lazy<IPluginNotifications> PluginNotifications { get; }
        Lazy<AlcoholVolumeChecker> AlcoholVolumeChecker { get; }
        /// <summary>
        /// Reading Value yields another bundle whose log and notifications sit behind a second
        /// level of Lazy and need their own Value read.
        /// </summary>
        Lazy<IScanViewModelDependencies> ScanViewModelDependencies { get; }
        Lazy<IInventarisationDraftDbOperations> InventarisationDraftDbOperations { get; }
        Lazy<ICommonDbOperations> CommonDbOperations { get; }
        Lazy<IInventarisationDraftLockWatcher> InventarisationDraftLockWatcher { get; }
    }
}
