using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.CommonMark
{
    /// <summary>Контракт для ViewModel для отображения списка продаж.</summary>
    public interface ICommonMarkSalesInfoViewModel : IWindowViewModelBase<ICommonMarkSalesInfoViewModel>, INotifyPropertyChanged
    {
        /// <summary>Продажи.</summary>
        ObservableCollection<ICommonMarkSaleViewModel> Sales { get; }
        /// <summary>Команда для обновления списка Представления продаж.</summary>
        ICommand UpdateCommand { get; }
        /// <summary>Команда для открытия отдельного окна с информацией о продаже.</summary>
        ICommand ShowCommonMarkSaleInfoCommand { get; }
        /// <summary>Команда для отправки всех продаж в Честный Знак.</summary>
        ICommand SendAllToChestnyZnakCommand { get; }
        /// <summary>Состояние синхронизации.</summary>
        string ChestnyZnakState { get; }
    }
}
