namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings
{
    /// <summary>
    /// Read-only settings snapshot. No caller reads it through this interface.
    /// </summary>
    public interface ISettingViewModel
    {
    }
}
