/*
 * Gives the operation service extensions a plugin log, resolved from the shared container on the
 * first read of Value rather than at construction, then cached for that instance.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public class OperationServiceExtensionsDependencies : IOperationServiceExtensionsDependencies
    {
        public OperationServiceExtensionsDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
