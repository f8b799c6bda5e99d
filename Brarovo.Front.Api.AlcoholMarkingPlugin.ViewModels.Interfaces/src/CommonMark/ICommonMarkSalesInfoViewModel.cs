/*
 * Window view model that lists marked-goods sales in an observable collection, so added or removed
 * rows update the view. It has commands to refresh, open one sale and send all to ChestnyZnak,
 * plus a state text.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.CommonMark
{
    public interface ICommonMarkSalesInfoViewModel : IWindowViewModelBase<ICommonMarkSalesInfoViewModel>
    {
        ObservableCollection<ICommonMarkSaleViewModel> Sales { get; }
        ICommand UpdateCommand { get; }
        ICommand ShowCommonMarkSaleInfoCommand { get; }
        ICommand SendAllToChestnyZnakCommand { get; }
        string ChestnyZnakState { get; }
    }
}
