using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Amounts;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Amounts
{
    /// <summary>
    /// Read-only window listing the amounts it is given, in the given order.
    /// </summary>
    public sealed class AmountsInfoViewModel : WindowViewModelBase<IAmountsInfoViewModel>, IAmountsInfoViewModel
    {
        public AmountsInfoViewModel(IReadOnlyList<IAmountViewModel> amounts)
        {
            Amounts = amounts;
        }

        public override string Title { get; set; } = UIResources.AmountsInfoViewModelTitle;

        public IReadOnlyList<IAmountViewModel> Amounts { get; }
    }
}
