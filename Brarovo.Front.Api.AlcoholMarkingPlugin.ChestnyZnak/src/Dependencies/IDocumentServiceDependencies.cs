/*
 * Contract for the document service's one lazily resolved logger dependency.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies
{
    public interface IDocumentServiceDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
