/*
 * Supplies the config service and plugin operations as Lazy values; each is obtained through Value
 * when it is first needed.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
	public interface ICommonNotificationsDependencies
	{
		Lazy<IConfigService> ConfigService { get; }
		Lazy<IPluginOperations> PluginOperations { get; }
	}
}
