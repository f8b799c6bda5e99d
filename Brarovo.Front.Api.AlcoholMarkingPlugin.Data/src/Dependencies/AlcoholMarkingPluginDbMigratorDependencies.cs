/*
 * Supplies the database migrator with its logger, wrapped in a Lazy so the container lookup
 * happens on the first read of Log.Value rather than when this object is built.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies
{
    public interface IAlcoholMarkingPluginDbMigratorDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }

    public class AlcoholMarkingPluginDbMigratorDependencies : IAlcoholMarkingPluginDbMigratorDependencies
    {
        public AlcoholMarkingPluginDbMigratorDependencies()
        {
            // The factory runs once; later reads of Value return the same logger.
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
