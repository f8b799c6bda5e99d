using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Taps
{
    /// <summary>
    /// Интерфейс ViewModel для окна отображения информации о кранах.
    /// </summary>
    public interface ITapsInfoViewModel : IWindowViewModelBase<ITapsInfoViewModel>, IWindowViewModelBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Has a setter as well as observable items. Replacing the whole collection needs a
        /// PropertyChanged notice for WPF bindings to follow it. Adding or removing items is
        /// reported by the collection itself.
        /// </summary>
        ObservableCollection<ITapViewModel> Taps { get; set; }

        /// <summary>
        /// Команда обновления информации о кранах.
        /// </summary>
        ICommand UpdateCommand { get; }

        /// <summary>
        /// Команда отображения информации о конкретном кране.
        /// </summary>
        ICommand ShowTapInfoCommand { get; }
    }
}
