namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.StrongAlcohol
{
    /// <summary>
    /// Window showing the current settings; it is closed by the window itself.
    /// </summary>
    public interface IStrongAlcoholSettingsInfoViewModel : ISettingsInfoViewModel<IStrongAlcoholSettingsViewModel>, IWindowViewModelBase<IStrongAlcoholSettingsInfoViewModel>
    {
    }
}
