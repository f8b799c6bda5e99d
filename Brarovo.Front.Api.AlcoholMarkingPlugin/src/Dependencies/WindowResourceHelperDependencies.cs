/*
 * Exposes the window shower as a Lazy, resolving IWindowsShower from ContainerService.Instance on
 * the first Value read and reusing that result for later reads on this holder.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class WindowResourceHelperDependencies : IWindowResourceHelperDependencies
    {
        public WindowResourceHelperDependencies()
        {
            WindowsShower = new Lazy<IWindowsShower>(() => ContainerService.Instance.Resolve<IWindowsShower>());
        }

        public Lazy<IWindowsShower> WindowsShower { get; }
    }
}
