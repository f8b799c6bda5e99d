/*
 * Supplies the main terminal config service's logger, resolved from the shared container on first
 * use rather than when this object is built.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs
{
	public class MainTerminalConfigServiceDependencies : IMainTerminalConfigServiceDependencies
	{
		public Lazy<ILogAlcoholMarkingPlugin> Log { get; } = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
	}
}
