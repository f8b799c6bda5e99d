using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PackedBeer
{
    /// <summary>Контракт для ViewModel для отображения списка продаж.</summary>
    public interface IPackedBeerMarkSalesInfoViewModel : IWindowViewModelBase<IPackedBeerMarkSalesInfoViewModel>, INotifyPropertyChanged
    {
        /// <summary>Продажи.</summary>
        ObservableCollection<IPackedBeerMarkSaleViewModel> Sales { get; }
        /// <summary>Команда для обновления списка Представления продаж.</summary>
        ICommand UpdateCommand { get; }
        /// <summary>Команда для открытия отдельного окна с информацией о продаже.</summary>
        ICommand ShowPackedBeerMarkSaleInfoCommand { get; }
        /// <summary>Команда для отправки всех продаж в ЕГАИС.</summary>
        ICommand SendAllToEgaisCommand { get; }

        /// <summary>Используется ли отправка ActWriteOff через УТМ.</summary>
        bool IsSendPackedBeerEgaisWriteOffActs { get; }
    }
}
