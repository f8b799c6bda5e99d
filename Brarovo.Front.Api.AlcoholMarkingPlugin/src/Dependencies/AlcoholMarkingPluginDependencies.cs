/*
 * Collects lazy handles to nine plugin services held in the shared ContainerService, for the
 * alcohol marking plugin code. The constructor only wraps a resolve call in each Lazy, so nothing
 * is looked up until a caller first reads that property's Value. The container therefore needs the
 * matching registration by that first read, not when this object is built.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class AlcoholMarkingPluginDependencies : IAlcoholMarkingPluginDependencies
    {
        public AlcoholMarkingPluginDependencies()
        {
            // Each Lazy uses the single-argument constructor, so its default
            // ExecutionAndPublication mode lets only one thread run the resolve, and every later
            // read returns that same result. If the resolve throws, the exception is cached and
            // rethrown on each further read of the same Lazy.
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            ConfigService = new Lazy<Core.LocalConfigs.IConfigService>(() => ContainerService.Instance.Resolve<Core.LocalConfigs.IConfigService>());
            StrongAlcoholSaleByTimeManager = new Lazy<IStrongAlcoholSaleByTimeManager>(() => ContainerService.Instance.Resolve<IStrongAlcoholSaleByTimeManager>());
            StrongAlcoholOperations = new Lazy<IStrongAlcoholOperations>(() => ContainerService.Instance.Resolve<IStrongAlcoholOperations>());
            WindowsShower = new Lazy<IWindowsShower>(() => ContainerService.Instance.Resolve<IWindowsShower>());
            NomenclatureSynchronizationManager = new Lazy<INomenclatureSynchronizationManager>(() => ContainerService.Instance.Resolve<INomenclatureSynchronizationManager>());
            // Unlike its neighbours, this entry asks the container for the concrete
            // CommonNotifications type rather than an interface.
            CommonNotifications = new Lazy<CommonNotifications>(() => ContainerService.Instance.Resolve<CommonNotifications>());
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
            InventarisationDraftDbOperations = new Lazy<IInventarisationDraftDbOperations>(() => ContainerService.Instance.Resolve<IInventarisationDraftDbOperations>());
        }

        /// <summary>
        /// All nine properties are get-only and set once in the constructor, so the Lazy wrappers
        /// stay fixed for the object's lifetime.
        /// </summary>
        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<Core.LocalConfigs.IConfigService> ConfigService { get; }

        public Lazy<IStrongAlcoholSaleByTimeManager> StrongAlcoholSaleByTimeManager { get; }
        public Lazy<IStrongAlcoholOperations> StrongAlcoholOperations { get; }
        public Lazy<IWindowsShower> WindowsShower { get; }
        public Lazy<INomenclatureSynchronizationManager> NomenclatureSynchronizationManager { get; }
        public Lazy<CommonNotifications> CommonNotifications { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
        public Lazy<IInventarisationDraftDbOperations> InventarisationDraftDbOperations { get; } 
    }
}
