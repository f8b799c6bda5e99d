using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    /// <summary>
    /// Dialog for scanning a single code. ScannedCode holds what was read, and IsShowSkip tells the
    /// view whether to offer SkipCommand alongside CloseCommand.
    /// </summary>
    public interface IScanViewModel : IWindowViewModelBase<IScanViewModel>, INotifyPropertyChanged
    {
        /// <summary>
        /// Сообщение
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Отсканированный код
        /// </summary>
        string ScannedCode { get; }

        /// <summary>
        /// Можно ли нажать Пропустить
        /// </summary>
        bool IsShowSkip { get; }

        /// <summary>
        /// Кнопка "Закрыть"
        /// </summary>
        ICommand CloseCommand { get; }

        /// <summary>
        /// Кнопка "Пропустить"
        /// </summary>
        ICommand SkipCommand { get; }
    }
}
