/*
 * Declares a view model contract with a title, popup content and property-change notification.
 */
using System.ComponentModel;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    public interface IViewModelBase : INotifyPropertyChanged
    {
        string Title { get; }

        object PopupContent { get; }
    }
}
