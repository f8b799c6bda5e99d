/*
 * Supplies only a lazily created plugin logger, created when its Value is first read.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public interface INomenclatureSynchronizationOperationsCallerDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
