/*
 * Abstract base for content view models: constructing any subclass registers its runtime type
 * against the interface T in the resolver taken from the container, so the interface can later be
 * looked up from the concrete type.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels
{
    /// <summary>
    /// Базовый класс для всех контенов
    /// </summary>
    public abstract class ContentViewModelBase<T> : BindableBase, IContentViewModelBase<T>
        where T : IContentViewModelBase<T>
    {
      
        protected ContentViewModelBase()
        {
            ContainerService.Instance
                .Resolve<IViewModelInterfaceResolver>()
                // ReSharper disable once VirtualMemberCallInConstructor
                .Register(GetType(), typeof(T));
        }
    }
}
