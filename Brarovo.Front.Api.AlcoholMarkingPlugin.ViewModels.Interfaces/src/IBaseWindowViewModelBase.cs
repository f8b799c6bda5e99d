/*
 * Lets a window view model receive an action that closes its window, and be told when the window
 * has loaded.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    public interface IBaseWindowViewModelBase
    {
        void SetCloseBaseWindowAction(Action closeWindowAction);
        void OnWindowLoaded();
    }
}
