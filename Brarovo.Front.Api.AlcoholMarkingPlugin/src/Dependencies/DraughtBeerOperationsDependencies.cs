/*
 * Provides draught beer operations with lazily resolved logging, barcode, configuration, keg tap
 * and amount, window display and plugin services. Each property's factory calls
 * ContainerService.Instance.Resolve only on the first Value read. This object can therefore be
 * created before registrations exist, and services that are never read are never resolved.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class DraughtBeerOperationsDependencies : IDraughtBeerOperationsDependencies
    {
        /// <summary>
        /// Each dependency object builds its own wrappers, so two instances resolve separately;
        /// whether they end up with the same service depends on how the container registered it.
        /// </summary>
        public DraughtBeerOperationsDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            BarcodeHelper = new Lazy<IBarcodeHelper>(() => ContainerService.Instance.Resolve<IBarcodeHelper>());
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            KegTapAndAmountDbOperations = new Lazy<IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());
            WindowsShower = new Lazy<IWindowsShower>(() => ContainerService.Instance.Resolve<IWindowsShower>());
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IBarcodeHelper> BarcodeHelper { get; }
        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }
        public Lazy<IWindowsShower> WindowsShower { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
    }
}
