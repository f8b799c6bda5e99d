/*
 * Provides the UTM exchange manager with its logger, configuration and HTTP call service as Lazy
 * wrappers that resolve from the shared container on first access.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Dependencies
{
    public class UtmExchangeManagerDependencies : IUtmExchangeManagerDependencies
    {
        public UtmExchangeManagerDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            // The HTTP call service and its own dependencies are resolved only when the manager
            // first reads Value, and that same cached instance is returned afterwards.
            HttpCallService = new Lazy<IUtmHttpCallService>(() => ContainerService.Instance.Resolve<IUtmHttpCallService>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<IUtmHttpCallService> HttpCallService { get; }
    }
}
