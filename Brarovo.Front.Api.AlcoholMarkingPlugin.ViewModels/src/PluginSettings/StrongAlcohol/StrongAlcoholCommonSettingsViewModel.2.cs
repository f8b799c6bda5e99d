/*
 * Backs the strong alcohol common settings subtab. It exposes the shared config for binding,
 * inherits the boolean toggle command, and offers five commands. Each of those commands passes its
 * own SettingsAndOperationsEnum value to the close callback. Through PluginSettingsViewModel that
 * stores the value and closes the settings window, so choosing one of these items ends the window
 * and leaves the chosen value readable.
 */
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.StrongAlcohol;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.StrongAlcohol
{
    internal sealed class StrongAlcoholCommonSettingsViewModel : ContentSettingsViewModelBase<IStrongAlcoholCommonSettingsViewModel>, IStrongAlcoholCommonSettingsViewModel
    {
        /// <summary>
        /// The same ConfigViewModel instance the window and the other subtabs hold, so bound edits
        /// show up in all of them.
        /// </summary>
        public IConfigViewModel ChangedConfig { get; }
        public ICommand NomenclatureCommand { get; }
        public ICommand SetFsrarIdCommand { get; }
        public ICommand SetUtmAddressCommand { get; }
        public ICommand SetVolumeNotificationPeriodicityInMinutesCommand { get; }
        public ICommand ConfigureNotificationTerminalsCommand { get; private set; }

        public StrongAlcoholCommonSettingsViewModel(ConfigViewModel changedConfig, Action<string, string, string, Action<bool>> changeBoolSettingAction, Action<SettingsAndOperationsEnum?> closeAction)
            : base(changeBoolSettingAction)
        {
            ChangedConfig = changedConfig;
            
            // Each command only reports which item was chosen through closeAction; the subtab
            // itself changes no setting here.
            NomenclatureCommand = new Command(() => closeAction(SettingsAndOperationsEnum.StrongAlcoholNomenclature));
            SetFsrarIdCommand = new Command(() => closeAction(SettingsAndOperationsEnum.StrongAlcoholSetFsrarId));
            SetUtmAddressCommand = new Command(() => closeAction(SettingsAndOperationsEnum.StrongAlcoholSetUtmAddress));
            SetVolumeNotificationPeriodicityInMinutesCommand = new Command(() => closeAction(SettingsAndOperationsEnum.StrongAlcoholSetVolumeNotificationPeriodicityInMinutes));
            ConfigureNotificationTerminalsCommand = new Command(() => closeAction(SettingsAndOperationsEnum.StrongAlcoholConfigureNotificationTerminals));
        }
        
    }
}
