/*
 * Supplies a single Lazy logger, obtained through Value on first use.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
	public interface IOperationServiceExtensionsDependencies
	{
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
	}
}
