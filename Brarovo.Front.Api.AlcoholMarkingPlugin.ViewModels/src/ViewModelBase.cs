/*
 * Base for view models that, when constructed, register their runtime type against interface T
 * with a resolver taken from the shared container, and expose popup content that raises change
 * notification.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels
{
    public abstract class ViewModelBase<T> : BaseWindowViewModelBase, IViewModelBase<T>
        where T : IViewModelBase<T>
    {
        public abstract string Title { get; set; }

        protected ViewModelBase()
        {
            // GetType gives the most-derived class, so a FooViewModel deriving from
            // ViewModelBase<IFoo> registers FooViewModel against IFoo.
            ContainerService.Instance.Resolve<IViewModelInterfaceResolver>().Register(GetType(), typeof(T));
        }

        private object popupContent;

        public object PopupContent
        {
            get => popupContent;

            protected set
            {
                // Skips the notification when the new value equals the current one, including null
                // replacing null.
                if (Equals(value, popupContent))
                {
                    return;
                }

                popupContent = value;
                RaisePropertyChanged();
            }
        }
    }
}
