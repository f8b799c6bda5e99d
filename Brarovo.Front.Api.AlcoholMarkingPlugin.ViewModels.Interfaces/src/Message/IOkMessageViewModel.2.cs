using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Message
{
    /// <summary>
    /// Интерфейс окна с сообщением. Пользователь обязан нажать кнопку "ОК"
    /// </summary>
    public interface IOkMessageViewModel : IWindowViewModelBase<IOkMessageViewModel>, INotifyPropertyChanged
    {
        /// <summary>
        /// Сообщение окна
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Команда закрытия
        /// </summary>
        ICommand CloseCommand { get; }

        /// <summary>
        /// Использовать ли альтернативный стиль для кнопок
        /// </summary>
        bool UseAlternativeStyle { get; }
    }
}
