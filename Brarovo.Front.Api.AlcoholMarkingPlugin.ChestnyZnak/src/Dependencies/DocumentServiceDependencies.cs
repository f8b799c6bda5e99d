/*
 * Holds the document service's logger as a Lazy that resolves ILogAlcoholMarkingPlugin from the
 * shared container the first time Value is read.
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
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
