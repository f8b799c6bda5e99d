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

    /// <summary>
    /// Closes the window once it has supplied its close action; before that it does nothing.
    /// </summary>
    internal void CloseWindow() => CloseBaseWindowAction?.Invoke();
  }
}
