/*
 * Supplies the storage data context with a logger; the class resolves it from the shared container
 * on the first Value read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies
{
    public interface IStorageDataContextDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }

    public class StorageDataContextDependencies : IStorageDataContextDependencies
    {
        public StorageDataContextDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
