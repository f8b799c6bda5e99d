/*
 * Implements the keyboard factory by building a KeyboardViewModel from the given close callback
 * and default text, always passing null as the third argument.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Chooser;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Chooser
{
    internal sealed class DefaultKeyboardViewModelFactory : IKeyboardViewModelFactory
    {
        public IKeyboardViewModel Create(Action<string> closeAction, string defaultValue)
        {
            return new KeyboardViewModel(closeAction, defaultValue, null);
        }
    }
}
