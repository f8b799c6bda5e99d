/*
 * Supplies a Lazy logger and Lazy plugin operations, each obtained on first Value read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
	public interface ITerminalsActualizerDependencies
	{
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
		Lazy<IPluginOperations> PluginOperations { get; }
	}
}
