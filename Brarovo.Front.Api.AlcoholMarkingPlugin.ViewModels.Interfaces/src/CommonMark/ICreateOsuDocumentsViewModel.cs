using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.CommonMark
{
    /// <summary>
    /// Представляет собой ViewModel для создания документа об окончательном расходе марок АП
    /// </summary>
    public interface ICreateOsuDocumentsViewModel : IWindowViewModelBase<ICreateOsuDocumentsViewModel>, IWindowViewModelBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Сообщение о ходе создания документов
        /// </summary>
        string Message { get; set; }

        /// <summary>
        /// Команда отправки документа
        /// </summary>
        ICommand SendDocumentCommand { get; }

        /// <summary>
        /// Доступна ли команда отправки
        /// </summary>
        bool CanSendDocument { get; }
    }
}
