/*
 * Settings view model for the draught beer section: it builds nine bindable commands that cover
 * nomenclature, amounts, documents, tap info and tap/keg handling. Each command forwards the
 * caller's close callback, an operation value and a localized title to the base
 * InvokeSettingsOperation. The constructor only wires these commands and does no work itself. The
 * edited config is kept both for binding and for the one operation choice that is made at
 * execution time.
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

    internal sealed class DraughtBeerSettingsViewModel : ContentSettingsViewModelBase<IDraughtBeerSettingsViewModel>,
        IDraughtBeerSettingsViewModel
    {
        public DraughtBeerSettingsViewModel(
            ConfigViewModel changedConfig,
            Action<string, string, string, Action<bool>> changeBoolSettingAction,
            Action<SettingsAndOperationsEnum?> closeAction)
            : base(changeBoolSettingAction)
        {
            ChangedConfig = changedConfig;
            // The ternary sits inside the lambda, so the operation is chosen each time the command
            // runs, not when it is built. If UseVersionWithLoadTTK is toggled later, the same
            // command switches target: true selects the TTK nomenclature load and false selects
            // the barcode load.
            NomenclatureCommand = new Command(() => InvokeSettingsOperation(
                    closeAction,
                    ChangedConfig.UseVersionWithLoadTTK
                        ? SettingsAndOperationsEnum.LightAlcoholLoadTTKNomenclatureOperation
                        : SettingsAndOperationsEnum.LightAlcoholLoadBarcodesNomenclatureOperation,
                    UIResources.Nomenclature));
            // The amounts, documents and tap info commands use one fixed operation each; only the
            // enum value and the UIResources title change.
            AmountsCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.LightAlcoholAmountOperation,
                UIResources.Amount));
            ShowDraftBeerDocumentsCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.LightAlcoholSelectDocumentsOperation,
                UIResources.DocumentsInfo));
            ShowTapInfoCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.LightAlcoholShowTapsInfoOperation,
                UIResources.TapsInfo));
            // Connect and disconnect are separate operations on the keg-to-tap link, each with its
            // own title.
            ConnectingKegToTapCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.LightAlcoholConnectingKegToTapOperation,
                UIResources.ConnectKegToTap));
            DisconnectingKegFromTapCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.LightAlcoholDisconnectingKegFromTapOperation,
                UIResources.TapOperationDisconnectingKegFromTap));
            // Add, remove and edit tap share identical wiring. A new tap operation needs its own
            // enum value, a resource string and a matching command property.
            AddTapCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.AddTapOperation,
                UIResources.TapOperationAddTap));
            RemoveTapCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.RemoveTapOperation,
                UIResources.TapOperationRemoveTap));
            EditTapCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.EditTapOperation,
                UIResources.TapOperationEditTap));
        }

        /// <summary>
        /// The NomenclatureCommand lambda reads UseVersionWithLoadTTK through this property at
        /// execution time.
        /// </summary>
        public IConfigViewModel ChangedConfig { get; }
        public ICommand NomenclatureCommand { get; }
        public ICommand AmountsCommand { get; }
        public ICommand ShowDraftBeerDocumentsCommand { get; }
        public ICommand ShowTapInfoCommand { get; }
        public ICommand ConnectingKegToTapCommand { get; }
        public ICommand DisconnectingKegFromTapCommand { get; }
        public ICommand AddTapCommand { get; }
        public ICommand RemoveTapCommand { get; }
        public ICommand EditTapCommand { get; }
    }
}
