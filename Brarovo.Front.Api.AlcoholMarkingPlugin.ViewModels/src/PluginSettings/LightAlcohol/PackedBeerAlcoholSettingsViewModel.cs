/*
 * Settings view model for the packed beer section: it builds four bindable commands covering
 * nomenclature, two write-off act settings and mark sales info. When executed, each command
 * forwards the caller's close callback, one fixed operation value and a localized title to the
 * base InvokeSettingsOperation. The constructor only wires these commands. The edited config is
 * stored for binding, and the boolean-setting callback goes to the base class unchanged.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.LightAlcohol
{
    using System;
    using System.Windows.Input;
    using Core.Common;
    using Data.Interfaces.Enums;
    using Localization;
    using ViewModels.Interfaces.PluginSettings;
    using ViewModels.Interfaces.PluginSettings.LightAlcohol;

    internal sealed class PackedBeerAlcoholSettingsViewModel : ContentSettingsViewModelBase<IPackedBeerAlcoholSettingsViewModel>,
        IPackedBeerAlcoholSettingsViewModel
    {
        public PackedBeerAlcoholSettingsViewModel(
            ConfigViewModel changedConfig,
            Action<string, string, string, Action<bool>> changeBoolSettingAction,
            Action<SettingsAndOperationsEnum?> closeAction)
            : base(changeBoolSettingAction)
        {
            ChangedConfig = changedConfig;
            // Unlike the draught beer nomenclature command, this operation is fixed and does not
            // depend on UseVersionWithLoadTTK.
            NomenclatureCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.PackedBeerAlcoholLoadNomenclatureOperation,
                UIResources.Nomenclature));
            // Keg beer and packed beer write-off acts are set through two separate operations, so
            // each flag is changed on its own.
            SetIsSendKegBeerEgaisWriteOffActsCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.PackedBeerAlcoholSetIsSendKegBeerEgaisWriteOffActsOperation,
                UIResources.IsSendKegBeerEgaisWriteOffActs));
            SetIsSendPackedBeerEgaisWriteOffActsCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.PackedBeerAlcoholSetIsSendPackedBeerEgaisWriteOffActsOperation,
                UIResources.IsSendPackedBeerEgaisWriteOffActs));
            // The mark sales info screen takes its title from the Cheques resource.
            ShowPackedBeerMarkSalesInfoCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.PackedBeerAlcoholShowMarkSalesInfoOperation,
                UIResources.Cheques));
        }

        /// <summary>
        /// Exposed as IConfigViewModel, although the constructor receives the concrete
        /// ConfigViewModel.
        /// </summary>
        public IConfigViewModel ChangedConfig { get; }
        public ICommand NomenclatureCommand { get; }
        public ICommand SetIsSendKegBeerEgaisWriteOffActsCommand { get; }
        public ICommand SetIsSendPackedBeerEgaisWriteOffActsCommand { get; }
        public ICommand ShowPackedBeerMarkSalesInfoCommand { get; }
    }
}
