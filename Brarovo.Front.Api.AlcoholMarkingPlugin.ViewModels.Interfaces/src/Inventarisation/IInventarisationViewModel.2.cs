using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation
{
    /// <summary>
    /// Stock-count window. A code arrives through ScannedCodeCommand or ChooseProductCommand,
    /// FocusScan returns focus to the code field, ClearCommand resets the input, and IsEnableSave
    /// gates saving.
    /// </summary>
    public interface IInventarisationViewModel : IWindowViewModelBase<IInventarisationViewModel>, INotifyPropertyChanged
    {
        /// <summary>
        /// Отсканированный код
        /// </summary>
        string ScannedCode { get; }

        /// <summary>
        /// Фокус на поле ввода кода
        /// </summary>
        bool FocusScan { get; }

        /// <summary>
        /// Команда получения отсканированного кода и отображения его на экране
        /// </summary>
        ICommand ScannedCodeCommand { get; }

        /// <summary>
        /// Команда открытия окна выбора товара
        /// </summary>
        ICommand ChooseProductCommand { get; }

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
