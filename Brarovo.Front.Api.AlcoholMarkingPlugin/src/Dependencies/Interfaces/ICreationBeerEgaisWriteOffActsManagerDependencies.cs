/*
 * Supplies lazily resolved logging, configuration, keg-tap database operations, packed-beer mark
 * sale database operations and plugin operations. Each member is built only on first Value access.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
    public interface ICreationBeerEgaisWriteOffActsManagerDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }

        Lazy<IConfigService> ConfigService { get; }

        Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }

        Lazy<IPackedBeerMarkSaleDbOperations> PackedBeerMarkSaleDbOperations { get; }

        Lazy<IPluginOperations> PluginOperations { get; }

    }
}
