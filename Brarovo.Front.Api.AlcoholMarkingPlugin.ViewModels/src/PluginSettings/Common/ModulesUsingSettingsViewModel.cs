/*
 * Settings view model for the modules-usage section: it keeps the edited config for binding and
 * passes the boolean-setting callback unchanged to the shared base class.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.Common
{
    using System;
    using ViewModels.Interfaces.PluginSettings;
    using ViewModels.Interfaces.PluginSettings.Common;

    internal sealed class ModulesUsingSettingsViewModel : ContentSettingsViewModelBase<IModulesUsingSettingsViewModel>,
        IModulesUsingSettingsViewModel
    {
        public ModulesUsingSettingsViewModel(ConfigViewModel changedConfig,
            Action<string, string, string, Action<bool>> changeBoolSettingAction)
            : base(changeBoolSettingAction)
        {
            // The constructor takes the concrete ConfigViewModel, but the property exposes it only
            // as IConfigViewModel.
            ChangedConfig = changedConfig;
        }

        public IConfigViewModel ChangedConfig { get; }
    }
}
