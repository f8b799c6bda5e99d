namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers
{
    using System;

    using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;

    /// <summary>
    /// Helper for searching of window resources.
    /// </summary>
    internal sealed class WindowResourceHelper : IWindowResourceHelper
    {
        /// <summary>
        /// The window shower.
        /// </summary>
        private readonly Lazy<IWindowsShower> windowsShower = new Lazy<IWindowsShower>(
            () => ContainerService.Instance.Resolve<IWindowsShower>());

        /// <summary>
        /// Finds resource by key in current windows.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        public object FindResource(object key)
        {
            // The shower is resolved from the container on first use, not at construction, so the
            // helper can be created before the container is populated.
            return this.windowsShower.Value.FindWindowResource(key);
        }
    }
}
