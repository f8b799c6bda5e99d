/*
 * Lets the authorization service receive its logger as a deferred Lazy value.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies
{
    public interface IAuthorizationServiceDependencies
    {
        Lazy< ILogAlcoholMarkingPlugin> Log { get; }
    }
}
