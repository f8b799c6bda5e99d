/*
 * Holds a single Lazy logger, resolved from ContainerService.Instance on the first Value read and
 * cached thereafter, so creating this object never touches the container.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class ConfigExternalOperationsCallerDependencies : IConfigExternalOperationsCallerDependencies
    {
        public ConfigExternalOperationsCallerDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
