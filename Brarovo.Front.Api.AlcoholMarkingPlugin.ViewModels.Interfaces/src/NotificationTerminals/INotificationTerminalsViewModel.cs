/*
 * Window view model for choosing which terminals get notifications: an all-terminals flag, the
 * terminal list, a save command, and a nullable bool Result.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.NotificationTerminals
{
    public interface INotificationTerminalsViewModel : IWindowViewModelBase<INotificationTerminalsViewModel>
    {
        bool IsAllTerminalsSelected { get; set; }
        ObservableCollection<ITerminalItemViewModel> Terminals { get; }
        ICommand SaveResultCommand { get; }
        bool? Result { get; }
    }
}
