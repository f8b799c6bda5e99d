/*
 * Gives the terminals actualizer a logger and plugin operations, each wrapped in a Lazy that asks
 * ContainerService.Instance for the service only when its Value is first read, then returns that
 * result afterwards.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class TerminalsActualizerDependencies : ITerminalsActualizerDependencies
    {
        public TerminalsActualizerDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
    }
}
