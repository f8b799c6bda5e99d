/*
 * Each constructor call registers the instance's runtime type against the interface T in the
 * container's IViewModelInterfaceResolver; that resolver keeps only the first mapping per type, so
 * later instances leave it unchanged.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common.Navigation.Interfaces.ContentView;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels
{
  public abstract class ContentViewModelBase<T> : BindableBase, IContentViewModelBase<T> where T : IContentViewModelBase<T>
  {
    protected ContentViewModelBase()
    {
      ContainerService.Instance.Resolve<IViewModelInterfaceResolver>().Register(GetType(), typeof(T));
    }
  }
}
