/*
 * Bundles the logger, config service and plugin operations, each wrapped in Lazy so that
 * resolution is deferred until its Value is first read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
	public interface IAlcoholVolumeCheckManagerDependencies
	{
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
		Lazy<IConfigService> ConfigService { get; }
		Lazy<IPluginOperations> PluginOperations { get; }
	}
}
