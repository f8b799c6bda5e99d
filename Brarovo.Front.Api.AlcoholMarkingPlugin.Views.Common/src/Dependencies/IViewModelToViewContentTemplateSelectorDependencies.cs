/*
 * Declares two lazily supplied services, WindowResourceHelper and ViewModelInterfaceResolver, that
 * the template selector reads through Lazy wrappers.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Dependencies
{
    /// <summary>
    ///     Описание контракта зависимостей для ViewModelToViewContentTemplateSelector
    /// </summary>
    public interface IViewModelToViewContentTemplateSelectorDependencies
    {
        Lazy<IWindowResourceHelper> WindowResourceHelper { get; }

        Lazy<IViewModelInterfaceResolver> ViewModelInterfaceResolver { get; }
    }
}
