using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.OpenForBottling.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.OpenForBottling
{
    /// <summary>
    /// Интерфейс для ViewModel для отображения окна для сканирования
    /// основных кодов упаковки для списка "Розлив"
    /// </summary>
    public interface IOpenForBottlingViewModel : IWindowViewModelBase<IOpenForBottlingViewModel>, INotifyPropertyChanged
    {
        /// <summary>
        /// Отсканированный код
        /// </summary>
        string ScannedCode { get; }

        /// <summary>
        /// Сообщение об успешности выполняемой операции
        /// </summary>
        string OperationMessage { get; }

        /// <summary>
        /// Фокус на поле ввода кода
        /// </summary>
        bool FocusScan { get; }

        /// <summary>
        /// Коллекция отсканированных продуктов
        /// </summary>
        ObservableCollection<IOpenForBottling> OpenForBottlings { get; }

        /// <summary>
        /// Команда получения отсканированного кода и отображения его на экране
        /// </summary>
        ICommand ScannedCodeCommand { get; }

        /// <summary>
        /// Команда сохранения данных
        /// </summary>
        ICommand SaveCommand { get; }

        /// <summary>
        /// Команда очистки введенных данных
        /// </summary>
        ICommand ClearCommand { get; }

        /// <summary>
        /// Команда закрытия окна
        /// </summary>
        ICommand CloseCommand { get; }

        /// <summary>
        /// Активна ли кнопка сохранения данных
        /// </summary>
        bool IsEnableSave { get; }
    }
}
