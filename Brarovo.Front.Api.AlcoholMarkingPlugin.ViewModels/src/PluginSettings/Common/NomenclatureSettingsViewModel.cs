/*
 * Settings view model for the nomenclature section. It keeps the edited config for binding and
 * builds two commands. When executed, each command calls the base InvokeSettingsOperation with the
 * caller's close callback, one fixed operation value and a localized title. The constructor only
 * wires these commands and leaves the rest to that base method.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.Common
{
    using System;
    using System.Windows.Input;
    using Core.Common;
    using Data.Interfaces.Enums;
    using Localization;
    using ViewModels.Interfaces.PluginSettings;
    using ViewModels.Interfaces.PluginSettings.Common;

    internal sealed class NomenclatureSettingsViewModel : ContentSettingsViewModelBase<INomenclatureSettingsViewModel>,
        INomenclatureSettingsViewModel
    {
        public NomenclatureSettingsViewModel(
            ConfigViewModel changedConfig,
            Action<string, string, string, Action<bool>> changeBoolSettingAction,
            Action<SettingsAndOperationsEnum?> closeAction)
            : base(changeBoolSettingAction)
        {
            ChangedConfig = changedConfig;
            // The lambda captures closeAction, so the same callback reaches
            // InvokeSettingsOperation on every execution without being kept in a field.
            LoadNomenclatureCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.LoadNomenclatureOperation,
                UIResources.LoadNomenclature));
            // This follows the same pattern as the command above; only the operation value and the
            // title differ.
            PeriodMinutesSyncNomenclatureCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.SetPeriodMinutesLoadNomenclatureOperation,
                UIResources.SyncInterval));
        }

        public IConfigViewModel ChangedConfig { get; }
        public ICommand LoadNomenclatureCommand { get; }
        public ICommand PeriodMinutesSyncNomenclatureCommand { get; }
    }
}
