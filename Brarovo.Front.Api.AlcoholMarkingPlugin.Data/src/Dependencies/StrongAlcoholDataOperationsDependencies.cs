/*
 * Collects what strong-alcohol data operations depend on: logging, open-for-bottling database
 * operations, configuration and plugin operations. It follows the same pattern as the volume
 * checker bundle but has no order-sale data slot. Each slot is a Lazy whose factory asks the
 * shared container, so nothing is resolved until a caller reads Value.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies
{
    public interface IStrongAlcoholDataOperationsDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
        Lazy<IConfigService> ConfigService { get; }
        Lazy<IPluginOperations> PluginOperations { get; }
    }

    public class StrongAlcoholDataOperationsDependencies : IStrongAlcoholDataOperationsDependencies
    {
        /// <summary>
        /// Each instance holds its own Lazy objects, so resolved services are cached per instance,
        /// not shared across instances.
        /// </summary>
        public StrongAlcoholDataOperationsDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            OpenForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
    }
}
