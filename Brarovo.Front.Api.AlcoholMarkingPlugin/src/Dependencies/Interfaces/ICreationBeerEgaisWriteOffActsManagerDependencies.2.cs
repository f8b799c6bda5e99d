/*
 * Supplies five Lazy services: logger, config, keg tap and amount database operations, packed beer
 * mark sale database operations and plugin operations, each obtained through its Value on first
 * use.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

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
