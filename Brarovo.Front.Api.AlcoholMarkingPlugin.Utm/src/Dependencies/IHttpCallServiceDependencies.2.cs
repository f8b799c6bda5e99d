/*
 * Lists the dependencies an HTTP call service needs: logger, configuration, XML converter and HTTP
 * client factory, each wrapped in Lazy so creation can wait until first use.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Converters;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Dependencies
{
    public interface IHttpCallServiceDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        Lazy<IConfigService> Config { get; }
        Lazy<IXmlConverter> XmlConverter { get; }
        Lazy<IHttpClientFactory> HttpClientFactory { get; }
    }
}
