/*
 * Bundles five services that an alcohol volume checker uses: configuration, open-for-bottling and
 * order-sale database operations, logging and plugin operations. The interface lets a checker take
 * all its collaborators as one object, so another implementation can be passed in place of this
 * container-backed one. The constructor resolves nothing: each Lazy calls the container on the
 * first Value read and keeps that result.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies
{
    public interface IAlcoholVolumeCheckerDependencies
    {
        Lazy<IConfigService> ConfigService { get; }
        Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
        Lazy<IOrderSaleDataDbOperations> OrderSaleDataOperations { get; }
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        Lazy<IPluginOperations> PluginOperations { get; }
    }

    public class AlcoholVolumeCheckerDependencies : IAlcoholVolumeCheckerDependencies
    {
        /// <summary>
        /// Only factories are stored here, so an error from a resolve shows up at the first Value
        /// read of that property, not at construction. The default Lazy mode caches that error and
        /// rethrows it on later reads.
        /// </summary>
        public AlcoholVolumeCheckerDependencies()
        {
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            OpenForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
            OrderSaleDataOperations = new Lazy<IOrderSaleDataDbOperations>(() => ContainerService.Instance.Resolve<IOrderSaleDataDbOperations>());
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
        }

        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
        public Lazy<IOrderSaleDataDbOperations> OrderSaleDataOperations { get; }
        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
    }
}
