/*
 * Resolves a window resource by passing the key unchanged to the WindowsShower dependency's
 * FindWindowResource and returning its result.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers {
	sealed class WindowResourceHelper : IWindowResourceHelper {
		readonly IWindowResourceHelperDependencies deps;

		public WindowResourceHelper(IWindowResourceHelperDependencies deps) {
			this.deps = deps;
		}

		public object FindResource(object key) {
			return deps.WindowsShower.Value.FindWindowResource(key);
		}
	}
}
