/*
 * Supplies the authorization service's logger as a Lazy. The Lazy resolves
 * ILogAlcoholMarkingPlugin from the shared container on the first read of Value, not at
 * construction.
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
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        }
        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
