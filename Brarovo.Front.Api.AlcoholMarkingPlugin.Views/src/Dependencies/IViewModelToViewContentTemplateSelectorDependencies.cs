/*
 * Declares the lazily created services that a template selector mapping view models to views
 * depends on.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Dependencies
{
    public interface IViewModelToViewContentTemplateSelectorDependencies
    {
        Lazy<IWindowResourceHelper> WindowResourceHelper { get; }
        Lazy<IViewModelInterfaceResolver> ViewModelInterfaceResolver { get; }
    }
}
