/*
 * Builds the command set for the draught beer sub-tab of the light alcohol settings. The
 * constructor turns each command into a call to the supplied closeAction delegate with one fixed
 * SettingsAndOperationsEnum value, so the view model runs no operation itself and only reports
 * which one was chosen. The bool-setting delegate goes straight to the base class. The config view
 * model is kept for the view and for choosing the nomenclature operation.
 */
using System;
using System.Windows.Input;

using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.LightAlcohol;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.LightAlcohol
{
    /// <summary>
    /// Вью-модель, хранящая настройки для модуля алкогольной продукции.
    /// Вкладка "Слабоалкогольная продукция".
    /// Вложенная вкладка "Разливное пиво".
    /// </summary>
    internal sealed class DraughtBeerSettingsViewModel : ContentSettingsViewModelBase<IDraughtBeerSettingsViewModel>, IDraughtBeerSettingsViewModel
    {
        /// <summary>
        /// Both delegates are captured by the command lambdas, so they must stay usable for as long
        /// as any command can be executed.
        /// </summary>
        public DraughtBeerSettingsViewModel(
            ConfigViewModel changedConfig,
            Action<string, string, string, Action<bool>> changeBoolSettingAction,
            Action<SettingsAndOperationsEnum?> closeAction)
            : base(changeBoolSettingAction)
        {
            ChangedConfig = changedConfig;

            // The flag is read inside the lambda, so the choice follows its value when the command
            // executes, not when it is built. With UseVersionWithLoadTTK true the delegate gets
            // Nomenclature_EGAIS3, and with false it gets Nomenclature.
            NomenclatureCommand = new Command(() => closeAction(ChangedConfig.UseVersionWithLoadTTK
                ? SettingsAndOperationsEnum.Nomenclature_EGAIS3
                : SettingsAndOperationsEnum.Nomenclature));
            // Each remaining command passes a constant value. ConnectingKegToTap,
            // ShowDraftBeerDocuments and ShowTapInfo are the same values the main operations tab
            // sends, so both tabs hand the delegate identical requests.
            AmountsCommand = new Command(() => closeAction(SettingsAndOperationsEnum.Amounts));
            ShowDraftBeerDocumentsCommand = new Command(() => closeAction(SettingsAndOperationsEnum.ShowDraftBeerDocuments));
            ShowTapInfoCommand = new Command(() => closeAction(SettingsAndOperationsEnum.ShowTapInfo));
            ConnectingKegToTapCommand = new Command(() => closeAction(SettingsAndOperationsEnum.ConnectingKegToTap));
            DisconnectingKegFromTapCommand = new Command(() => closeAction(SettingsAndOperationsEnum.DisconnectingKegFromTap));
            AddTapCommand = new Command(() => closeAction(SettingsAndOperationsEnum.AddTap));
            RemoveTapCommand = new Command(() => closeAction(SettingsAndOperationsEnum.RemoveTap));
            EditTapCommand = new Command(() => closeAction(SettingsAndOperationsEnum.EditTap));
        }

        /// <summary>
        /// Exposed through the interface type, although the constructor requires the concrete
        /// ConfigViewModel.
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
