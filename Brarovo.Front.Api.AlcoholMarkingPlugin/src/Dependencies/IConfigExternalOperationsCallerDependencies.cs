/*
 * Supplies only a lazily created plugin logger, built when its Value is first read.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public interface IConfigExternalOperationsCallerDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
