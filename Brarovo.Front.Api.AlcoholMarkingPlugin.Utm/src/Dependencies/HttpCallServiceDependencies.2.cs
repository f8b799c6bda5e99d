/*
 * Provides the HTTP call service with its logger, configuration, XML converter and HTTP client
 * factory, each as a Lazy wrapper that resolves from the shared container.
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
            // Each lambda runs only on the first read of Value, so constructing this object needs
            // nothing registered yet, and later reads reuse the instance Lazy has cached.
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
