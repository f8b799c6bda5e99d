/*
 * Supplies the HTTP call service with four dependencies, each wrapped in a Lazy whose factory
 * resolves the interface from the shared ContainerService instance. Nothing is resolved when the
 * object is built. Each service is looked up the first time its Value is read, and the instance is
 * kept for later reads, so a missing registration only surfaces at that first read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Converters;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Dependencies
{
    public class HttpCallServiceDependencies : IHttpCallServiceDependencies
    {
        public HttpCallServiceDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            Config = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            XmlConverter = new Lazy<IXmlConverter>(() => ContainerService.Instance.Resolve<IXmlConverter>());
            HttpClientFactory = new Lazy<IHttpClientFactory>(() => ContainerService.Instance.Resolve<IHttpClientFactory>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IConfigService> Config { get; }
        public Lazy<IXmlConverter> XmlConverter { get; }
        public Lazy<IHttpClientFactory> HttpClientFactory { get; }
    }
}
