namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.DraughtBeer
{
    /// <summary>
    /// Window showing the current settings; it is closed by the window itself.
    /// </summary>
    public interface IDraughtBeerSettingsInfoViewModel : ISettingsInfoViewModel<IDraughtBeerSettingsViewModel>, IWindowViewModelBase<IDraughtBeerSettingsInfoViewModel>
    {
    }
}
