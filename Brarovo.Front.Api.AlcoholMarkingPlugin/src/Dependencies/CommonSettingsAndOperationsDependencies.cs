/*
 * Supplies logging, configuration and nomenclature synchronization services as Lazy wrappers.
 * Construction resolves nothing; each service is fetched from ContainerService.Instance once, on
 * its first Value read, then cached by that wrapper.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class CommonSettingsAndOperationsDependencies : Interfaces.ICommonSettingsAndOperationsDependencies
    {
        /// <summary>
        /// Only the factories are stored, so a missing registration surfaces at the first Value
        /// read of that property, not when this object is created.
        /// </summary>
        public CommonSettingsAndOperationsDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            NomenclatureSynchronizationManager = new Lazy<INomenclatureSynchronizationManager>(() => ContainerService.Instance.Resolve<INomenclatureSynchronizationManager>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }

        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<INomenclatureSynchronizationManager> NomenclatureSynchronizationManager { get; }
    }
}
