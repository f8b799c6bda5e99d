/*
 * Default implementation that resolves both services from the shared container, each one on its
 * own and only when its Value is first read, so creating this object does not touch the container.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Dependencies
{
    /// <summary>
    ///     Реализация дефолтных зависимостей (используется при создании ViewModelToViewContentTemplateSelector)
    /// </summary>
    public class ViewModelToViewContentTemplateSelectorDependencies : IViewModelToViewContentTemplateSelectorDependencies
    {
        public ViewModelToViewContentTemplateSelectorDependencies()
        {
            // These Lazy instances use the default thread-safe mode, so concurrent first reads
            // resolve each service only once.
            WindowResourceHelper = new Lazy<IWindowResourceHelper>(() => ContainerService.Instance.Resolve<IWindowResourceHelper>());
            ViewModelInterfaceResolver = new Lazy<IViewModelInterfaceResolver>(() => ContainerService.Instance.Resolve<IViewModelInterfaceResolver>());
        }

        #region IViewModelToViewContentTemplateSelectorDependencies

        public Lazy<IWindowResourceHelper> WindowResourceHelper { get; }

        public Lazy<IViewModelInterfaceResolver> ViewModelInterfaceResolver { get; }

        #endregion IViewModelToViewContentTemplateSelectorDependencies
    }
}
