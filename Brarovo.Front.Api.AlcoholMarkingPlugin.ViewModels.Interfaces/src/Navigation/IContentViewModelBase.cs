using System.ComponentModel;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common.Navigation.Interfaces.ContentView
{
    /// <summary>
    /// Page shown inside a window, typed by its own interface T, the type the view is looked up by.
    /// </summary>
    public interface IContentViewModelBase<T> : INotifyPropertyChanged where T : IContentViewModelBase<T>
    {
    }
}
