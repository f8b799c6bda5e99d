/*
 * Declares the logger that a window shower depends on, wrapped in Lazy to defer its creation.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Dependencies {
    public interface IWindowsShowerDependencies {
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
	}
}
