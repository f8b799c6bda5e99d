using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    /// <summary>
    /// Реализация интерфейса для отрисовки клавиатуры для ввода текста
    /// </summary>
    public interface IKeyboardViewModel : IWindowViewModelBase<IKeyboardViewModel>, INotifyPropertyChanged
    {
        /// <summary>
        /// Сохранить результат
        /// </summary>
        ICommand SaveChangesCommand { get; }

        /// <summary>
        /// Закрыть окно
        /// </summary>
        ICommand CloseCommand { get; }

        /// <summary>
        /// Результат окна
        /// </summary>
        string Result { get; set; } 

        /// <summary>
        /// Введенный текст
        /// </summary>
        string Input { get; set; }         
    }
}
