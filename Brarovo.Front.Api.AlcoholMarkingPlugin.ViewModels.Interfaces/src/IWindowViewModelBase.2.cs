using System.ComponentModel;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    /// <summary>
    /// Интерфейс для представления и обработки пользовательских действий со страницей.
    /// </summary>
    public interface IWindowViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Заголовок страницы.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Содержимое страницы.
        /// </summary>
        object PopupContent { get; }
    }
}
