/*
 * Implements the operations bundle by wrapping four ContainerService lookups in Lazy objects, so
 * constructing this class resolves nothing. Each service is looked up the first time its Value is
 * read, and the Lazy keeps that result for every later read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public class ViewModelOperationsDependencies: IViewModelOperationsDependencies
    {
        public ViewModelOperationsDependencies()
        {
            // The default Lazy mode is thread-safe, so concurrent first reads run a lookup once;
            // if a lookup throws, that exception is cached and rethrown on each later Value read.
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            OpenForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
            StrongAlcoholDataOperations = new Lazy<IStrongAlcoholDataOperations>(() => ContainerService.Instance.Resolve<IStrongAlcoholDataOperations>());
        }
        
        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
        public Lazy<IStrongAlcoholDataOperations> StrongAlcoholDataOperations { get; }
    }
}
