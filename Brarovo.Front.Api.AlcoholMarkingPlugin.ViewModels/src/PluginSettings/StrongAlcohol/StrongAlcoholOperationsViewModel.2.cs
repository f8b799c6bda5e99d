/*
 * Backs the strong alcohol operations subtab. It exposes the shared config for binding and
 * inherits the boolean toggle command. Its three commands each pass a distinct
 * SettingsAndOperationsEnum value to the close callback. In PluginSettingsViewModel that stores
 * the value and closes the settings window.
 */
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.StrongAlcohol;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.StrongAlcohol
{
    internal sealed class StrongAlcoholOperationsViewModel : ContentSettingsViewModelBase<IStrongAlcoholOperationsViewModel>, IStrongAlcoholOperationsViewModel
    {
        /// <summary>
        /// Holds the shared ConfigViewModel passed in by the window, not a copy.
        /// </summary>
        public IConfigViewModel ChangedConfig { get; }
        public ICommand OpenForBottlingCommand { get; }
        public ICommand InventariseLeftOversCommand { get; }
        public ICommand ChangeExciseStampVolumeCommand { get; }

        public StrongAlcoholOperationsViewModel(ConfigViewModel changedConfig, Action<string, string, string, Action<bool>> changeBoolSettingAction, Action<SettingsAndOperationsEnum?> closeAction)
            : base(changeBoolSettingAction)
        {
            ChangedConfig = changedConfig;

            // No operation runs here; each command only hands its enum value to closeAction.
            OpenForBottlingCommand = new Command(() => closeAction(SettingsAndOperationsEnum.StrongAlcoholOpenForBottling));
            InventariseLeftOversCommand = new Command(() => closeAction(SettingsAndOperationsEnum.StrongAlcoholInventariseLeftOvers));
            ChangeExciseStampVolumeCommand = new Command(() => closeAction(SettingsAndOperationsEnum.StrongAlcoholChangeExciseStampVolume));
        }
    }
}
