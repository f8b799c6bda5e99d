/*
 * Declares a single dependency, a plugin log wrapped in Lazy so it is built only on first Value
 * access.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Dependencies
{
	public interface IMainTerminalConfigServiceDependencies
	{
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
	}
}
