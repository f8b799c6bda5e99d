/*
 * Backs the general strong-alcohol settings page. It exposes the edited configuration and five
 * commands: nomenclature, FSRAR id, UTM address, volume notification interval and notification
 * terminals. When executed, each command calls the base class's InvokeSettingsOperation with the
 * shared close callback, its own SettingsAndOperationsEnum value and a localized title. None takes
 * a parameter, so each command always passes the same pair of values.
 */
using System;
using System.Windows.Input;
using JetBrains.Annotations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.StrongAlcohol;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.StrongAlcohol
{
    [UsedImplicitly]
    internal sealed class StrongAlcoholCommonSettingsViewModel : ContentSettingsViewModelBase<IStrongAlcoholCommonSettingsViewModel>,
                                                                 IStrongAlcoholCommonSettingsViewModel
    {
        public StrongAlcoholCommonSettingsViewModel(ConfigViewModel changedConfig,
                                                    Action<string, string, string, Action<bool>> changeBoolSettingAction,
                                                    Action<SettingsAndOperationsEnum?> closeAction) : base(changeBoolSettingAction)
        {
            ChangedConfig = changedConfig;

            NomenclatureCommand = new Command(() => InvokeSettingsOperation(closeAction, SettingsAndOperationsEnum.Nomenclature, UIResources.Nomenclature));

            SetFsrarIdCommand = new Command(() => InvokeSettingsOperation(closeAction, SettingsAndOperationsEnum.StrongAlcoholFSRARId, UIResources.FSRARId));

            // The command is paired with the StrongAlcoholAddress enum value and the Address
            // title, and the UTM name appears only in the property.
            SetUtmAddressCommand = new Command(() => InvokeSettingsOperation(closeAction, SettingsAndOperationsEnum.StrongAlcoholAddress, UIResources.Address));

            // The minute unit in the property name is not enforced here, because the command only
            // forwards the interval enum value and its title.
            SetVolumeNotificationPeriodicityInMinutesCommand = new Command(() => InvokeSettingsOperation(closeAction,
                                                                                                         SettingsAndOperationsEnum.StrongAlcoholVolumeNotificationInterval,
                                                                                                         UIResources.VolumeNotificationInterval));

            ConfigureNotificationTerminalsCommand = new Command(() => InvokeSettingsOperation(closeAction,
                SettingsAndOperationsEnum.StrongAlcoholVolumeNotificationTerminals,
                UIResources.VolumeNotificationTerminals));
        }


        public IConfigViewModel ChangedConfig { get; }

        public ICommand NomenclatureCommand { get; }

        public ICommand SetFsrarIdCommand { get; }

        public ICommand SetUtmAddressCommand { get; }

        public ICommand SetVolumeNotificationPeriodicityInMinutesCommand { get; }

        /// <summary>
        /// Unlike the other commands, this property has a private setter, but within this class it
        /// is assigned only in the constructor.
        /// </summary>
        public ICommand ConfigureNotificationTerminalsCommand { get; private set; }
    }
}
