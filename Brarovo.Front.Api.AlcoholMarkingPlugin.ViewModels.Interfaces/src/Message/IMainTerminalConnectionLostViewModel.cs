/*
 * Window view model shown when the connection to the main terminal is lost: a message, a finish
 * text and the finish command.
 */
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Message
{
    public interface IMainTerminalConnectionLostViewModel : IWindowViewModelBase<IMainTerminalConnectionLostViewModel>
    {
        string Message { get; }
        string FinishText { get; }
        ICommand FinishCommand { get; }
    }
}
