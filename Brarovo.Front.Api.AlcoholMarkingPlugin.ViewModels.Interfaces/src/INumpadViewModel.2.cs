using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    /// <summary>
    /// Реализация интерфейса для отрисовки цифровой клавиатуры для ввода числа
    /// </summary>
    public interface INumpadViewModel : IWindowViewModelBase<INumpadViewModel>, INotifyPropertyChanged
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
        decimal? Result { get; set; } 

        /// <summary>
        /// Введенное число
        /// </summary>
        decimal Input { get; set; }

        /// <summary>
        /// Сообщение окна
        /// </summary>
        string Message { get; set; }

        /// <summary>
        /// Разрешен ввод дробных чисел
        /// </summary>
        bool AllowDecimalPlaces { get; set; }
    }
}
