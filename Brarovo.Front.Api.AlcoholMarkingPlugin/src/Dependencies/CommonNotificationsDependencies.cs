/*
 * Gives notification code lazily resolved access to configuration and plugin operations; each
 * wrapper asks ContainerService.Instance for its service on the first Value read and reuses that
 * instance afterwards.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class CommonNotificationsDependencies : ICommonNotificationsDependencies
    {
        /// <summary>
        /// Nothing is resolved here, so construction succeeds even before the container is
        /// populated.
        /// </summary>
        public CommonNotificationsDependencies()
        {
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
        }

        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
    }
}
