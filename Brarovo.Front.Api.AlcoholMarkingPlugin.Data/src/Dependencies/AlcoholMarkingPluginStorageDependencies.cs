/*
 * Gives storage code a logger and the MigrationsRunner, each resolved from the shared container
 * only when its Value is first read. Building this object touches no container, and each Lazy
 * keeps the first result it gets for the life of this instance.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies
{
    public interface IAlcoholMarkingPluginStorageDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        Lazy<MigrationsRunner> MigrationsRunner { get; }
    }

    public class AlcoholMarkingPluginStorageDependencies : IAlcoholMarkingPluginStorageDependencies
    {
        public AlcoholMarkingPluginStorageDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            // MigrationsRunner is requested by its concrete class rather than through an
            // interface.
            MigrationsRunner = new Lazy<MigrationsRunner>(() => ContainerService.Instance.Resolve<MigrationsRunner>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<MigrationsRunner> MigrationsRunner { get; }
    }
}
