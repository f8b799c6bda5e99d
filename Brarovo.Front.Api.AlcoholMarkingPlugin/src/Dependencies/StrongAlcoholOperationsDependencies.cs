/*
 * Gathers the services used by strong alcohol operations into one holder, each wrapped in a Lazy
 * whose factory reads the shared ContainerService.Instance only when Value is first read. Building
 * the holder therefore never calls Resolve. Every registration a member needs must exist before
 * that member's first Value access. A factory that throws on that first access makes the same Lazy
 * rethrow on later reads.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class StrongAlcoholOperationsDependencies : IStrongAlcoholOperationsDependencies
    {
        /// <summary>
        /// Each factory runs at most once per holder instance under the default thread-safe Lazy
        /// mode, so concurrent first reads still resolve a member only a single time here.
        /// </summary>
        public StrongAlcoholOperationsDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            BarcodeHelper = new Lazy<IBarcodeHelper>(() => ContainerService.Instance.Resolve<IBarcodeHelper>());
            OpenForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            UtmExchangeManager = new Lazy<IUtmExchangeManager>(() => ContainerService.Instance.Resolve<IUtmExchangeManager>());
            WindowsShower = new Lazy<IWindowsShower>(() => ContainerService.Instance.Resolve<IWindowsShower>());
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
            // Unlike its neighbours, this member is not resolved as a whole: the container
            // supplies only IViewManager, and a new ViewManagerExtendedKeyboardProvider wrapping
            // it is built on first access, one per holder instance.
            ExtendedKeyboardProvider = new Lazy<IExtendedKeyboardProvider>(() => new ViewManagerExtendedKeyboardProvider(ContainerService.Instance.Resolve<IViewManager>()));
            OrderSaleDataDbOperations = new Lazy<IOrderSaleDataDbOperations>(() => ContainerService.Instance.Resolve<IOrderSaleDataDbOperations>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IBarcodeHelper> BarcodeHelper { get; }
        public Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<IUtmExchangeManager> UtmExchangeManager { get; }
        public Lazy<IWindowsShower> WindowsShower { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
        public Lazy<IExtendedKeyboardProvider> ExtendedKeyboardProvider { get; }
        public Lazy<IOrderSaleDataDbOperations> OrderSaleDataDbOperations { get; }
    }
}
