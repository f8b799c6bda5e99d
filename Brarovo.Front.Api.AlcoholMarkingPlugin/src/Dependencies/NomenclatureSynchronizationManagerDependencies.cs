/*
 * Bundles the services the nomenclature synchronization manager uses, each as a Lazy wrapper
 * around a lookup in the shared ContainerService.Instance container. Nothing is resolved when the
 * object is built. Each service is fetched from the container the first time its Value is read,
 * and later reads return that same result. The container therefore needs these registrations only
 * by the time a service is first used, not when this object is created.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class NomenclatureSynchronizationManagerDependencies : INomenclatureSynchronizationManagerDependencies
    {
        /// <summary>
        /// The Lazy constructor that takes only a factory is thread-safe and runs the factory once.
        /// If Resolve throws, that exception is cached and rethrown on every later Value read.
        /// </summary>
        public NomenclatureSynchronizationManagerDependencies(){
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            CommonDbOperations = new Lazy<ICommonDbOperations>(() => ContainerService.Instance.Resolve<ICommonDbOperations>());
            KegTapAndAmountDbOperations = new Lazy<IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
            PluginNotifications = new Lazy<IPluginNotifications>(() => ContainerService.Instance.Resolve<IPluginNotifications>());
            PluginServices = new Lazy<IPluginServices>(() => ContainerService.Instance.Resolve<IPluginServices>());
            NomenclatureService = new Lazy<INomenclatureService>(() => ContainerService.Instance.Resolve<INomenclatureService>());
        }
        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }

        public Lazy<ICommonDbOperations> CommonDbOperations { get; }
        public Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }
        public Lazy<IConfigService> ConfigService { get; }

        public Lazy<IPluginOperations> PluginOperations { get; }
        public Lazy<IPluginNotifications> PluginNotifications { get; }
        public Lazy<IPluginServices> PluginServices { get; }
        public Lazy<INomenclatureService> NomenclatureService { get; }
    }
}
