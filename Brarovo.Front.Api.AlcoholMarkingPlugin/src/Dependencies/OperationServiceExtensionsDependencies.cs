/*
 * Supplies the log service for operation service extensions as a Lazy, so the container is queried
 * only on the first read of Log.Value and that result is kept afterwards.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class OperationServiceExtensionsDependencies : IOperationServiceExtensionsDependencies
    {
        public OperationServiceExtensionsDependencies(){
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
