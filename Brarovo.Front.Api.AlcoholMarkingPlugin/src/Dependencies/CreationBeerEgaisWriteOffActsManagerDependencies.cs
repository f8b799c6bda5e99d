/*
 * Gathers the logger, configuration, keg tap and amount operations, packed beer mark sale
 * operations and plugin operations for the write-off acts manager. Every member is a Lazy whose
 * factory resolves from ContainerService.Instance. Only the services actually read are ever
 * resolved, and each is resolved at most once per instance of this class.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class CreationBeerEgaisWriteOffActsManagerDependencies : ICreationBeerEgaisWriteOffActsManagerDependencies
    {
        /// <summary>
        /// The container must hold a registration for a service before its wrapper's Value is first
        /// read. If Resolve throws at that point, the default-mode Lazy remembers the exception and
        /// rethrows it on every later read.
        /// </summary>
        public CreationBeerEgaisWriteOffActsManagerDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            KegTapAndAmountDbOperations = new Lazy<IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());
            PackedBeerMarkSaleDbOperations = new Lazy<IPackedBeerMarkSaleDbOperations>(() => ContainerService.Instance.Resolve<IPackedBeerMarkSaleDbOperations>());
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
        }

        #region Implementation bit of ICreationBeerEgaisWriteOffActsManagerDependencies

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }
        public Lazy<IPackedBeerMarkSaleDbOperations> PackedBeerMarkSaleDbOperations { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }

        #endregion
    }
}
