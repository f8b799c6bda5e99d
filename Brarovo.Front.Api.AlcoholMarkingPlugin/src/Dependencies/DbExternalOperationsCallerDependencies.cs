/*
 * Wraps the logger in a Lazy, deferring the ContainerService.Instance lookup to the first Value
 * read and caching the result for later reads.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class DbExternalOperationsCallerDependencies : IDbExternalOperationsCallerDependencies
    {
        public DbExternalOperationsCallerDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
