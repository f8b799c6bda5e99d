/*
 * Window view model that lists packed beer sales in an observable collection, with commands to
 * refresh, open one sale and send all to EGAIS, plus an IsSendPackedBeerEgaisWriteOffActs flag.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PackedBeer
{
    public interface IPackedBeerMarkSalesInfoViewModel : IWindowViewModelBase<IPackedBeerMarkSalesInfoViewModel>
    {
        ObservableCollection<IPackedBeerMarkSaleViewModel> Sales { get; }
        ICommand UpdateCommand { get; }
        ICommand ShowPackedBeerMarkSaleInfoCommand { get; }
        ICommand SendAllToEgaisCommand { get; }
        bool IsSendPackedBeerEgaisWriteOffActs { get; }
    }
}
