/*
 * Window view model for a message with one close command and a flag that picks an alternative
 * style.
 */
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Message
{
    public interface IOkMessageViewModel : IWindowViewModelBase<IOkMessageViewModel>
    {
        string Message { get; }
        ICommand CloseCommand { get; }
        bool UseAlternativeStyle { get; }
    }
}
