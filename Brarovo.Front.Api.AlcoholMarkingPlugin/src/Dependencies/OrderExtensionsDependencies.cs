/*
 * Provides the log and plugin operations services for order extensions, each a Lazy over a
 * container lookup. Each service is resolved on its own first use, so reading Log does not resolve
 * PluginOperations.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class OrderExtensionsDependencies : IOrderExtensionsDependencies
    {
        public OrderExtensionsDependencies(){
            Log = new Lazy<ILogAlcoholMarkingPlugin>(()=> ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            PluginOperations = new Lazy<IPluginOperations>(()=> ContainerService.Instance.Resolve<IPluginOperations>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }

        public Lazy<IPluginOperations> PluginOperations { get; }
    }
}
