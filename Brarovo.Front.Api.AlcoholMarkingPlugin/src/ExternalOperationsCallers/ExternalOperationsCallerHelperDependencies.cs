/*
 * Supplies the default dependencies of ExternalOperationsCallerHelper. The plugin operations
 * service is resolved from the container on the first access of the Lazy value, not when this
 * object is constructed.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers
{
    public class ExternalOperationsCallerHelperDependencies : IExternalOperationsCallerHelperDependencies
    {
        public ExternalOperationsCallerHelperDependencies()
        {
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
        }

        public Lazy<IPluginOperations> PluginOperations { get; }
    }
}
