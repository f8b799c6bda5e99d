using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    /// <summary>
    /// Реализация интерфейса для реализации поиска 
    /// </summary>
    public interface ISearchViewModel
    {
        /// <summary>
        /// Команда для поиска 
        /// </summary>
        ICommand SearchCommand { get; }

        /// <summary>
        /// Команда для сброса результатов поиска
        /// </summary>
        ICommand ResetSearchCommand { get; }

        /// <summary>
        /// Набранный текст для поиска
        /// </summary>
        string SearchResult { get; }
    }
}
