/*
 * Window view model for opening products for bottling: an observable list of IOpenForBottling
 * lines, an operation message, save, clear and close commands, IsEnableSave and IsScanningCode.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.OpenForBottling.Data;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.OpenForBottling
{
    public interface IOpenForBottlingViewModel : IWindowViewModelBase<IOpenForBottlingViewModel>
    {
        string OperationMessage { get; }
        ObservableCollection<IOpenForBottling> OpenForBottlings { get; }
        ICommand SaveCommand { get; }
        ICommand ClearCommand { get; }
        ICommand CloseCommand { get; }
        bool IsEnableSave { get; }
        bool IsScanningCode { get; }
    }
}
