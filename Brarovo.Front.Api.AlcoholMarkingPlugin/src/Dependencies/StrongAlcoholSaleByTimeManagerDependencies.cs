/*
 * Holds the logger, configuration, bottling database operations and plugin operations for the
 * sale-by-time manager. Each is resolved from ContainerService.Instance on its first Value access
 * rather than at construction, and that result is reused afterwards.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class StrongAlcoholSaleByTimeManagerDependencies : IStrongAlcoholSaleByTimeManagerDependencies
    {
        /// <summary>
        /// No resolution happens here, so this holder can be created before the container is
        /// filled. Whatever Resolve does for a missing registration happens at the first Value read
        /// of that member, not in this constructor.
        /// </summary>
        public StrongAlcoholSaleByTimeManagerDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            OpenForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
    }
}
