/*
 * The HTTP call service gets its logger and configuration, each as its own Lazy.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies
{
    public interface IHttpCallServiceDependencies
    {
        Lazy< ILogAlcoholMarkingPlugin> Log { get; }
        
        Lazy<IConfigService> ConfigService { get; }
    }
}
