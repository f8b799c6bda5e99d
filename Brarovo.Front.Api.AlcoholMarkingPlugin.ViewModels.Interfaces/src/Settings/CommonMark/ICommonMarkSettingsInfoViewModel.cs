namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.CommonMark
{
    /// <summary>
    /// Window showing the current settings; it is closed by the window itself.
    /// </summary>
    public interface ICommonMarkSettingsInfoViewModel : ISettingsInfoViewModel<ICommonMarkSettingsViewModel>, IWindowViewModelBase<ICommonMarkSettingsInfoViewModel>
    {
    }
}
