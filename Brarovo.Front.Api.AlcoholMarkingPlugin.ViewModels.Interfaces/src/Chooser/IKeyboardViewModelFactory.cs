/*
 * Creates a keyboard view model from a default value and a callback that receives a string.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Chooser
{
    public interface IKeyboardViewModelFactory
    {
        IKeyboardViewModel Create(Action<string> closeAction, string defaultValue);
    }
}
