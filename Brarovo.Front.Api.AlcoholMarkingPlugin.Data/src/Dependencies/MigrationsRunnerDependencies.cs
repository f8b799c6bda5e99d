/*
 * Provides the migrations runner with a logger and plugin operations. Each is resolved from the
 * shared container on its first Value access and then cached by its Lazy.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies
{
    public interface IMigrationsRunnerDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        Lazy<IPluginOperations> PluginOperations { get; }
    }

    public class MigrationsRunnerDependencies : IMigrationsRunnerDependencies
    {
        public MigrationsRunnerDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            // ContainerService.Instance is read inside the lambda, so the container used is the
            // one current when Value is first read.
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
    }
}
