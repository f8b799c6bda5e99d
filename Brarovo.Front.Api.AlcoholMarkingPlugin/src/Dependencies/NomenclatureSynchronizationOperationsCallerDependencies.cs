/*
 * Gives the nomenclature synchronization operations caller its log service, wrapped in a Lazy so
 * the container lookup waits until Log.Value is first read and is then reused.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class NomenclatureSynchronizationOperationsCallerDependencies : INomenclatureSynchronizationOperationsCallerDependencies
    {
        public NomenclatureSynchronizationOperationsCallerDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(()=> ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
