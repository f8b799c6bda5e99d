/*
 * Gives the HTTP call service a logger and a config service. Each sits behind its own Lazy,
 * resolved from the shared container on first use.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies
{
    public class HttpCallServiceDependencies : IHttpCallServiceDependencies
    {
        public HttpCallServiceDependencies()
        {
            Log = new Lazy< ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve< ILogAlcoholMarkingPlugin>());
            // The two Lazy values are independent. Reading ConfigService never resolves the
            // logger, and reading Log never resolves the config service.
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve< IConfigService>());
        }

        public Lazy< ILogAlcoholMarkingPlugin> Log { get; }

        public Lazy<IConfigService> ConfigService { get; }
    }
}
