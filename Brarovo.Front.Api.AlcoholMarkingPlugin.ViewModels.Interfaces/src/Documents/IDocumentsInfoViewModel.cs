/*
 * Window view model for the document list. Documents has a setter as well as being observable, so
 * a binding must handle both item changes and replacement of the whole collection. Commands
 * refresh the list, send or check the selected rows, and open one document.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents
{
    public interface IDocumentsInfoViewModel : IWindowViewModelBase<IDocumentsInfoViewModel>
    {
        ObservableCollection<IDocumentViewModel> Documents { get; set; }
        ICommand UpdateCommand { get; }
        ICommand SendSelectedToChestnyZnakCommand { get; }
        ICommand CheckSelectedInEgaisCommand { get; }
        ICommand ShowDocumentInfoCommand { get; }
        string ChestnyZnakState { get; }
        bool IsKegDocument { get; }
        bool IsSendKegBeerEgaisWriteOffActs { get; }
    }
}
