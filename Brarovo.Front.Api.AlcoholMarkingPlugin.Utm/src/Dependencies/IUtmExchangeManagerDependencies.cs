/*
 * Groups the logging, configuration and UTM HTTP call services used by the exchange manager, each
 * wrapped in Lazy so it is created only on first use.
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
