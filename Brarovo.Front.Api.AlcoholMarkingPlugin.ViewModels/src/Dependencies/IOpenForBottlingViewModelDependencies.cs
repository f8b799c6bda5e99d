/*
 * Lists the nine services an open-for-bottling view model uses, each behind Lazy, including the
 * Utm exchange manager, which the inventarisation bundle does not have.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public interface IOpenForBottlingViewModelDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        Lazy<IBarcodeHelper> BarcodeHelper { get; }
        Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
        Lazy<IConfigService> ConfigService { get; }
        Lazy<IUtmExchangeManager> UtmExchangeManager { get; }
        Lazy<IPluginOperations> PluginOperations { get; }
        Lazy<IPluginNotifications> PluginNotifications { get; }
        Lazy<IStrongAlcoholDataOperations> StrongAlcoholDataOperations { get; }
        /// <summary>
        /// Nested scan bundle, whose log and notifications sit behind a second level of Lazy and
        /// need their own Value read.
        /// </summary>
        Lazy<IScanViewModelDependencies> ScanViewModelDependencies { get; }
    }
}
