/*
 * Contract for the HTTP call service's two lazily resolved dependencies, the logger and the config
 * service.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies
{
    public interface IHttpCallServiceDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        Lazy<IConfigService> ConfigService { get; }
    }
}
