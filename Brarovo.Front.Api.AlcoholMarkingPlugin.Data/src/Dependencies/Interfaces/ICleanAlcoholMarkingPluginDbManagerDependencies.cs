/*
 * Bundles the logger, configuration, plugin and database-operation services that a database
 * manager receives as a single dependency object.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies.Interfaces
{
    public interface ICleanAlcoholMarkingPluginDbManagerDependencies
    {
        /// <summary>
        /// Every member is a Lazy, so each service is built only when its Value is first read, not
        /// when this object is created.
        /// </summary>
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }

        Lazy<IKegTapAndAmountDbOperations> KegDataContext { get; }

        Lazy<ICommonMarkDbOperations> CommonMarkDataContext { get; }

        Lazy<IConfigService> ConfigService { get; }

        Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }

        Lazy<IOrderSaleDataDbOperations> OrderSaleDataDbOperations { get; }

        Lazy<IPluginOperations> PluginOperations { get; }
    }
}
