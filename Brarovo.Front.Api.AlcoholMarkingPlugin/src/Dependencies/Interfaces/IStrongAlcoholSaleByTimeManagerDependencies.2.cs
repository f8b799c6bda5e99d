/*
 * Supplies four Lazy services, namely logger, config, bottling database operations and plugin
 * operations, each obtained through its Value when first needed.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
	public interface IStrongAlcoholSaleByTimeManagerDependencies
	{
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
		Lazy<IConfigService> ConfigService { get; }
		Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
		Lazy<IPluginOperations> PluginOperations { get; }
	}
}
