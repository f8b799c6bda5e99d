/*
 * Settings page view model that exposes the edited config for binding and hands the bool-setting
 * change delegate to its base class.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.Common;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.Common
{
    internal sealed class ModulesUsingSettingsViewModel : ContentSettingsViewModelBase<IModulesUsingSettingsViewModel>, IModulesUsingSettingsViewModel
    {
        public ModulesUsingSettingsViewModel(ConfigViewModel changedConfig, Action<string, string, string, Action<bool>> changeBoolSettingAction)
            : base(changeBoolSettingAction)
        {
            ChangedConfig = changedConfig;
        }

        public Interfaces.PluginSettings.IConfigViewModel ChangedConfig { get; }
    }
}
