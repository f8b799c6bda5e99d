/*
 * Holds the title, text and close command for a window with one button. The view binds to these
 * values, and running CloseCommand invokes the action the caller passed in.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message
{
    internal sealed class OkMessageViewModel : WindowViewModelBase<IOkMessageViewModel>, IOkMessageViewModel
    {
        public OkMessageViewModel(string title, string message, Action closeAction, bool useAlternativeStyle = false)
        {
            Title = title;
            Message = message;
            UseAlternativeStyle = useAlternativeStyle;
            // When closeAction is null, CloseCommand stays null, so a bound button has no command
            // to run.
            if (closeAction != null)
                CloseCommand = new Command(closeAction);
        }

        public string Message { get; }
        public override string Title { get; set; }
        public ICommand CloseCommand { get; }
        public bool UseAlternativeStyle { get; }
    }
}
