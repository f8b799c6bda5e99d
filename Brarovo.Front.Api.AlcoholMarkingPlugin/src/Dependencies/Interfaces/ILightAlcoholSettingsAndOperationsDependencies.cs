/*
 * Extends the base settings bundle with lazily resolved configuration, draught-beer operations,
 * common mark database operations, a DecimalHelper and the ChestnyZnak exchange manager. It also
 * adds the beer write-off acts manager and packed beer mark sale operations. DecimalHelper is a
 * concrete class rather than an interface, so it cannot be swapped for another implementation
 * through this member.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
    public interface ILightAlcoholSettingsAndOperationsDependencies : IBaseSettingsAndOperationsDependencies
    {
        Lazy<IConfigService> ConfigService { get; }

        Lazy<IDraughtBeerOperations> DraughtBeerOperations { get; }

        Lazy<ICommonMarkDbOperations> CommonMarkOperations { get; }

        Lazy<DecimalHelper> DecimalHelper { get; }

        Lazy<IChestnyZnakExchangeManager> ChestnyZnakExchangeManager { get; }

        Lazy<ICreationBeerEgaisWriteOffActsManager> CreationBeerEgaisWriteOffActsManager { get; }

        Lazy<IPackedBeerMarkSaleDbOperations> PackedBeerMarkSaleDbOperations { get; }
    }
}
