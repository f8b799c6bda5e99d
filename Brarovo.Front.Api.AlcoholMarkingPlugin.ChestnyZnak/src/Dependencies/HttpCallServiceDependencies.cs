/*
 * Gives the HTTP call service its logger and config service. Each is a Lazy that resolves its
 * interface from ContainerService.Instance on the first read of Value, so resolution waits until
 * the HTTP code first uses it.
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
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IConfigService> ConfigService { get; }
    }
}
