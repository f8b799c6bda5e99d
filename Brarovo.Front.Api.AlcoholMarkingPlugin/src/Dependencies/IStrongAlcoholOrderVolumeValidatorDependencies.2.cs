/*
 * Supplies a Lazy logger and Lazy plugin operations, each obtained through its Value when first
 * read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
	public interface IStrongAlcoholOrderVolumeValidatorDependencies
	{
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
		Lazy<IPluginOperations> PluginOperations { get; }
	}
}
