/*
 * Supplies the exchange manager's dependencies from the shared container. Each Lazy resolves its
 * service from ContainerService.Instance only when Value is first read, so registrations must be
 * complete by then, not at construction.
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
            // A Lazy built from a factory runs it once. Later reads of Value return the same
            // instance, and an exception thrown by Resolve is cached and rethrown.
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerExtensions.Resolve<ILogAlcoholMarkingPlugin>(ContainerService.Instance));
            ConfigService = new Lazy<IConfigService>(() => ContainerExtensions.Resolve<IConfigService>(ContainerService.Instance));
            HttpCallService = new Lazy<IUtmHttpCallService>(() => ContainerExtensions.Resolve<IUtmHttpCallService>(ContainerService.Instance));
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<IUtmHttpCallService> HttpCallService { get; }
    }
}
