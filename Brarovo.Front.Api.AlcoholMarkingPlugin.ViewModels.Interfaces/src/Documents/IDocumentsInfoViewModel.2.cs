using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents
{
    /// <summary>Интерфейс ViewModel для отображения информации об документах (исходящие или входящие).</summary>
    public interface IDocumentsInfoViewModel : IWindowViewModelBase<IDocumentsInfoViewModel>, INotifyPropertyChanged
    {
        /// <summary>Документы</summary>
        ObservableCollection<IDocumentViewModel> Documents { get; set; }
        
        /// <summary>Команда обновления списка документов.</summary>
        ICommand UpdateCommand { get; }
        
        /// <summary>Команда отправки выбранных документов в Честный Знак.</summary>
        ICommand SendSelectedToChestnyZnakCommand { get; }

        /// <summary>Команда для проверки выбранных документов в ЕГАИС.</summary>
        ICommand CheckSelectedInEgaisCommand { get; }

        /// <summary>Команда просмотра информации об выбранном документе.</summary>
        ICommand ShowDocumentInfoCommand { get; }
        
        /// <summary>Состояние синхронизации.</summary>
        string ChestnyZnakState { get; }

        /// <summary>Это окно для отображения информации по документам для учета разлива (true) или оформления возврата (false)?</summary>
        bool IsKegDocument { get; }

        /// <summary>Используется ли отправка ActWriteOff через УТМ.</summary>
        bool IsSendKegBeerEgaisWriteOffActs { get; }
    }
}
