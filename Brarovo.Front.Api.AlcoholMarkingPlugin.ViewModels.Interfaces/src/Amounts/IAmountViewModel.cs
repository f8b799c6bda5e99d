/*
 * Exposes one decimal amount to a view, with change notification.
 */
using System.ComponentModel;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Amounts
{
    public interface IAmountViewModel : INotifyPropertyChanged
    {
        decimal Value { get; }
    }
}
