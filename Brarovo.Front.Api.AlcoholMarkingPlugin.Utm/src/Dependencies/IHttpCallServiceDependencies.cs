/*
 * Groups the services an HTTP call service needs, each behind a Lazy so that it is created only
 * when its Value is first read.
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
