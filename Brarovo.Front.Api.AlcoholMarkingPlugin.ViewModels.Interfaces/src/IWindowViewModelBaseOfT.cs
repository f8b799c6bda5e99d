namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    /// <summary>
    /// Window view model typed by its own interface T, the type the view is looked up by.
    /// </summary>
    public interface IWindowViewModelBase<T> : IWindowViewModelBase where T : IWindowViewModelBase<T>
    {
    }
}
