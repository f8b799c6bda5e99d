/*
 * Extends the base bundle with seven Lazy members: config, draught beer operations, common mark
 * operations, DecimalHelper, ChestnyZnak exchange manager, CreationBeerEgaisWriteOffActsManager
 * and packed beer mark sale operations. Together with the four inherited members, implementers
 * supply eleven Lazy values.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;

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
