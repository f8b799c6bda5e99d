/*
 * Window view model that shows amounts as a read-only list of IAmountViewModel items.
 */
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Amounts
{
    public interface IAmountsInfoViewModel : IWindowViewModelBase<IAmountsInfoViewModel>
    {
        IReadOnlyList<IAmountViewModel> Amounts { get; }
    }
}
