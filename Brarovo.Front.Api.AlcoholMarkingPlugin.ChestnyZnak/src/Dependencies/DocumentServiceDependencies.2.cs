/*
 * Gives the document service a logger that is resolved from the shared container the first time
 * Log.Value is read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies
{
    public class DocumentServiceDependencies : IDocumentServiceDependencies
    {
        public DocumentServiceDependencies()
        {
            // Creating this object does not touch the container. Resolution, and any failure from
            // it, happens on the first Value read.
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
