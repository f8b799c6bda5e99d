/*
 * Lists the UTM exchange manager's dependencies: logger, configuration service and the UTM HTTP
 * call service, each wrapped in Lazy for deferred creation.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Dependencies
{
    public interface IUtmExchangeManagerDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        Lazy<IConfigService> ConfigService { get; }
        Lazy<IUtmHttpCallService> HttpCallService { get; }
    }
}
