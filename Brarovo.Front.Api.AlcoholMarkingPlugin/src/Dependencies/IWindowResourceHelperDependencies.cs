/*
 * Supplies only a lazily created window shower, built on first Value access.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public interface IWindowResourceHelperDependencies
    {
        Lazy<IWindowsShower> WindowsShower { get; }
    }
}
