/*
 * Non-generic base for window view models: a title, a popup content object and property change
 * notification.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    public interface IWindowViewModelBase : System.ComponentModel.INotifyPropertyChanged
    {
        string Title { get; }
        object PopupContent { get; }
    }
}
