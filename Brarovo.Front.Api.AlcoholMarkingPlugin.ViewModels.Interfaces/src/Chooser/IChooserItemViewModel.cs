/*
 * An item in a chooser list: an untyped entity, its display name and a settable selection flag
 * with change notification.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Chooser
{
    public interface IChooserItemViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        object Entity { get; }
        string Name { get; }
        bool IsSelected { get; set; }
    }
}
