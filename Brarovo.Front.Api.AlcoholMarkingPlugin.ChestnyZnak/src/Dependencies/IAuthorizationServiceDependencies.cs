/*
 * Contract for the authorization service's single lazily resolved logger dependency.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies
{
    public interface IAuthorizationServiceDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
