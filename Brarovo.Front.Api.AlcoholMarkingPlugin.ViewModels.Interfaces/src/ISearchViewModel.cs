/*
 * Search contract mixed into list view models: commands to search and to reset, and a string
 * SearchResult.
 */
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    public interface ISearchViewModel
    {
        ICommand SearchCommand { get; }
        ICommand ResetSearchCommand { get; }
        string SearchResult { get; }
    }
}
