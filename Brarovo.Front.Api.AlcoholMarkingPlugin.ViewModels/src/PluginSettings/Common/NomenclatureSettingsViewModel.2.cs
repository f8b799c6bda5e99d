/*
 * Settings page view model for nomenclature that exposes the edited config and two commands for
 * nomenclature operations.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.Common;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.Common
{
    internal sealed class NomenclatureSettingsViewModel : ContentSettingsViewModelBase<INomenclatureSettingsViewModel>, INomenclatureSettingsViewModel
    {
        /// <summary>
        /// Each command calls closeAction with the SettingsAndOperationsEnum value that names its
        /// operation. Loading nomenclature or changing the sync period is left to whoever receives
        /// that value.
        /// </summary>
        public NomenclatureSettingsViewModel(ConfigViewModel changedConfig, Action<string, string, string, Action<bool>> changeBoolSettingAction, Action<Data.Interfaces.Enums.SettingsAndOperationsEnum?> closeAction) : base(changeBoolSettingAction)
        {
            ChangedConfig = changedConfig;
            LoadNomenclatureCommand = new Core.Common.Command(() => closeAction(Data.Interfaces.Enums.SettingsAndOperationsEnum.LoadNomenclature));
            PeriodMinutesSyncNomenclatureCommand = new Core.Common.Command(() => closeAction(Data.Interfaces.Enums.SettingsAndOperationsEnum.ChangePeriodMinutesSyncNomenclature));
        }

        public Interfaces.PluginSettings.IConfigViewModel ChangedConfig { get; }

        public System.Windows.Input.ICommand LoadNomenclatureCommand { get; }

        public System.Windows.Input.ICommand PeriodMinutesSyncNomenclatureCommand { get; }
    }
}
