/*
 * Window view model for the inventory window. One observable list holds the bottle volumes being
 * entered, with their sum, and another holds the products added so far. Flags tell the view which
 * mode it is in and whether a code scan is running. Commands choose, edit, add, delete and approve
 * products.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation
{
    public interface IInventarisationViewModel : IWindowViewModelBase<IInventarisationViewModel>
    {
        ObservableCollection<IInventariseBottleVolume> BottleVolumes { get; }
        ObservableCollection<IInventariseProduct> InventariseProducts { get; }
        /// <summary>
        /// The sum is an int while each bottle's Volume is int?, so an implementation that adds
        /// them up has to decide how unset volumes count.
        /// </summary>
        int BottleVolumesSum { get; }
        string OperationMessage { get; }
        bool IsShowInventariseProducts { get; }
        bool IsEditProductBottles { get; }
        bool IsAddProduct { get; }
        IInventariseProduct SelectedProduct { get; }
        ICommand ChooseProductCommand { get; }
        ICommand ClearCommand { get; }
        ICommand CloseCommand { get; }
        ICommand ChangeProductVolumeCommand { get; }
        ICommand ApproveCommand { get; }
        bool IsScanningCode { get; }
        ICommand DoInventarisationCommand { get; }
        ICommand AddProductCommand { get; }
        ICommand DeleteProductCommand { get; }
        ICommand CancelAddProductCommand { get; }
        ICommand ChangeBottlesCommand { get; }
        ICommand EditProductCommand { get; }
    }
}
