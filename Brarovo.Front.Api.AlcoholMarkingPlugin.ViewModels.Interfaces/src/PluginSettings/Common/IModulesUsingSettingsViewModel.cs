/*
 * Settings page for choosing which modules are used, exposing the edited configuration as
 * ChangedConfig.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.Common
{
    public interface IModulesUsingSettingsViewModel : IContentSettingsViewModelBase<IModulesUsingSettingsViewModel>
    {
        IConfigViewModel ChangedConfig { get; }
    }
}
