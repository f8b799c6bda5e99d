using System.ComponentModel;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    /// <summary>
    /// Интерфейс для ViewModel для отображения модального окна выбора времени с помощью цифровой клавиатуры
    /// </summary>
    public interface ITimeViewModel : IWindowViewModelBase<ITimeViewModel>, INotifyPropertyChanged
    {
        /// <summary>
        /// Команда для закрытия модального окна
        /// </summary>
        ICommand CloseCommand { get; }

        /// <summary>
        /// Команда для сохранения результата и закрытия окна
        /// </summary>
        ICommand SaveResultCommand { get; }

        /// <summary>
        /// Команда для обработки нажатия на кнопку с цифрами (0-9) и формирования времени
        /// </summary>
        Command<int> NumberButtonCommand { get; }

        /// <summary>
        /// Команда для обработки нажатия стрелки вверх для уменьшения цифр часов
        /// </summary>
        ICommand HourUpArrowPressedCommand { get; }

        /// <summary>
        /// Команда для обработки нажатия стрелки вниз для увеличения цифр часов
        /// </summary>
        ICommand HourDownArrowPressedCommand { get; }

        /// <summary>
        /// Команда для обработки нажатия стрелки вверх для уменьшения цифр минут
        /// </summary>
        ICommand MinuteUpArrowPressedCommand { get; }

        /// <summary>
        /// Команда для обработки нажатия стрелки вниз для увеличения цифр минут
        /// </summary>
        ICommand MinuteDownArrowPressedCommand { get; }

        /// <summary>
        /// Введенное количество часов
        /// </summary>
        int Hours { get; }

        /// <summary>
        /// Введенное количество минут
        /// </summary>
        int Minutes { get; }

        /// <summary>
        /// Выбранные разряд: часов или минут
        /// </summary>
        HourMinuteDigit CurrentDigit { get; set; }
    }
}
