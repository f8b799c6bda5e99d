using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Amounts;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Amounts
{
    /// <summary>
    /// One amount, set once at creation.
    /// </summary>
    public sealed class AmountViewModel : ImmutableObject, IAmountViewModel
    {
        public decimal Value { get; init; }
    }
}
