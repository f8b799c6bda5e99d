using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Message
{
    /// <summary>
    /// Интерфейс окна с вопросом Да/Нет
    /// </summary>
    public interface IYesNoMessageViewModel : IWindowViewModelBase<IYesNoMessageViewModel>, INotifyPropertyChanged
    {
        /// <summary>
        /// Сообщение окна
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Текст, отображаемый на кнопке "Yes"
        /// </summary>
        string YesText { get; }

        /// <summary>
        /// Текст, отображаемый на кнопке "No"
        /// </summary>
        string NoText { get; }

        /// <summary>
        /// Должны ли кнопки быть расположены в обратном порядке: Нет - Да
        /// </summary>
        bool IsReverseButtons { get; }

        /// <summary>
        /// Использовать ли альтернативный стиль для кнопок
        /// </summary>
        bool IsUseAlternativeStyle { get; }

        /// <summary>
        /// Команда для выбора Да, положительного сценария
        /// </summary>
        ICommand YesCommand { get; }

        /// <summary>
        /// Команда для выбора Нет, отрицательного сценария
        /// </summary>
        ICommand NoCommand { get; }
    }
}
