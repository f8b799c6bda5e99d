using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.CommonMark
{
    /// <summary>Интерфейс для ViewModel для отображения окна с прогрессом и выполнения переданного действия.</summary>
    public interface ISyncDoActionViewModel : IWindowViewModelBase<ISyncDoActionViewModel>, INotifyPropertyChanged
    {
        /// <summary>Сообщение.</summary>
        string Message { get; set; }

        /// <summary>Команда для выполнения переданного действия.</summary>
        ICommand DoActionCommand { get; }

        /// <summary>Можно выполнить переданное действие или нет.</summary>
        bool CanDoAction { get; }
    }
}
