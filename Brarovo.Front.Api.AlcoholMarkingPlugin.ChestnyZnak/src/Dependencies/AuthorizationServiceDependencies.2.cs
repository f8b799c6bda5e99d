/*
 * Gives the authorization service its logger as a Lazy, so the shared container is only asked for
 * it when Log.Value is first read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies
{
    public class AuthorizationServiceDependencies : IAuthorizationServiceDependencies
    {
        public AuthorizationServiceDependencies()
        {
            // Resolve runs once, on the first Value read, so the logger only has to be registered
            // by then. A failure is cached and thrown again on later reads.
            Log = new Lazy< ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve< ILogAlcoholMarkingPlugin>());
        }

        public Lazy< ILogAlcoholMarkingPlugin> Log { get; }
    }
}
