using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels
{
  public abstract class BaseWindowViewModelBase : BindableBase, IBaseWindowViewModelBase
  {
    protected Action CloseBaseWindowAction;

    /// <summary>
    /// The window supplies this after construction; until then CloseBaseWindowAction stays null.
    /// </summary>
    public void SetCloseBaseWindowAction(Action closeWindowAction)
    {
      CloseBaseWindowAction = closeWindowAction;
    }

    public virtual void OnWindowLoaded()
    {
    }
  }
}
