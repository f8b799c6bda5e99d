/*
 * Supplies a single Lazy IWindowsShower, obtained through Value when first read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
	public interface IWindowResourceHelperDependencies
	{
		Lazy<IWindowsShower> WindowsShower { get; }
	}
}
