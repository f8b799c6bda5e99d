/*
 * Gathers the seven services a database clean-up manager needs: logging, keg tap and amount
 * operations, common mark operations, configuration, open-for-bottling, order-sale data and plugin
 * operations. Each property wraps a container lookup in a Lazy, so only the services that are
 * actually read get resolved, and each is resolved at most once per instance of this class.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies
{
    public class CleanAlcoholMarkingPluginDbManagerDependencies : ICleanAlcoholMarkingPluginDbManagerDependencies
    {
        public CleanAlcoholMarkingPluginDbManagerDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            // KegDataContext and CommonMarkDataContext hold operation interfaces, and callers must
            // read them under these property names.
            KegDataContext = new Lazy<IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());
            CommonMarkDataContext = new Lazy<ICommonMarkDbOperations>(() => ContainerService.Instance.Resolve<ICommonMarkDbOperations>());
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            OpenForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
            OrderSaleDataDbOperations = new Lazy<IOrderSaleDataDbOperations>(() => ContainerService.Instance.Resolve<IOrderSaleDataDbOperations>());
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IKegTapAndAmountDbOperations> KegDataContext { get; }
        public Lazy<ICommonMarkDbOperations> CommonMarkDataContext { get; }
        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
        public Lazy<IOrderSaleDataDbOperations> OrderSaleDataDbOperations { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
    }
}
