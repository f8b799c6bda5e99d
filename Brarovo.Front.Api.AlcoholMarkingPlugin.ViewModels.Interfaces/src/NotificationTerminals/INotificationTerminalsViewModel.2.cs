/*
 * Window view model contract listing terminal items, with a select-all flag, a save command and
 * property change notifications.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.NotificationTerminals
{
    public interface INotificationTerminalsViewModel :
        IWindowViewModelBase<INotificationTerminalsViewModel>,
        INotifyPropertyChanged
    {
        bool IsAllTerminalsSelected { get; set; }
        
        ObservableCollection<ITerminalItemViewModel> Terminals { get; }

        ICommand SaveResultCommand { get; }
        
        /// <summary>
        /// Exposed read-only and nullable, so it may hold no value as well as true or false.
        /// </summary>
        bool? Result { get; }
    }
}
