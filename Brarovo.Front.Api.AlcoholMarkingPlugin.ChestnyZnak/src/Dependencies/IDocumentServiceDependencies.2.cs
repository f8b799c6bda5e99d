/*
 * The document service gets its logger as a deferred Lazy value.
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
