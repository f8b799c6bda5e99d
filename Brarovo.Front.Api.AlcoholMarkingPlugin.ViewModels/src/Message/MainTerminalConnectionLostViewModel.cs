/*
 * Holds the text for a window shown when the connection to the main terminal is lost. The window
 * offers a single finish button whose command runs the caller's action.
 */
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message
{
    internal sealed class MainTerminalConnectionLostViewModel : WindowViewModelBase<IMainTerminalConnectionLostViewModel>, IMainTerminalConnectionLostViewModel
    {
        public MainTerminalConnectionLostViewModel(string title, string message, string finishText, Action finishAction)
        {
            Title = title;
            Message = message;
            FinishText = finishText;
            // The finish action is required: a null action throws at construction rather than
            // producing a button that does nothing.
            FinishCommand = new Command(finishAction ?? throw new ArgumentNullException(nameof(finishAction)));
        }

        public override string Title { get; set; }

        public string Message { get; }

        public string FinishText { get; }

        public ICommand FinishCommand { get; }
    }
}
