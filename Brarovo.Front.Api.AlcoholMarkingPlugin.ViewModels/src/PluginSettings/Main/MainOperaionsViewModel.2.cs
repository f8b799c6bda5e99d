/*
 * Builds the command set of the main operations tab, which gathers shortcuts to operations that
 * also appear on narrower tabs. Each command is a lambda that passes one constant
 * SettingsAndOperationsEnum value to closeAction. None of them reads configuration, so unlike its
 * sibling view models this one is given no config view model.
 */
using System;
using System.Windows.Input;

using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.Main;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.Main
{
    /// <summary>
    /// Вью-модель, хранящая настройки для модуля алкогольной продукции.
    /// Вкладка "Основные операции".
    /// </summary>
    internal sealed class MainOperaionsViewModel : ContentSettingsViewModelBase<IMainOperaionsViewModel>, IMainOperaionsViewModel
    {
        /// <summary>
        /// The bool-setting delegate is handed only to the base class, and nothing in this class
        /// uses it directly.
        /// </summary>
        public MainOperaionsViewModel(
            Action<string, string, string, Action<bool>> changeBoolSettingAction,
            Action<SettingsAndOperationsEnum?> closeAction)
            : base(changeBoolSettingAction)
        {
            // These values repeat those sent by other tabs. ConnectingKegToTap,
            // ShowDraftBeerDocuments and ShowTapInfo match the draught beer tab. Withdrawal and
            // ShowWithdrawalDocuments match the withdrawal tab, and ShowCommonMarkSalesInfo
            // matches the marked goods tab. The delegate therefore receives the same value from
            // either place.
            ConnectingKegToTapCommand = new Command(() => closeAction(SettingsAndOperationsEnum.ConnectingKegToTap));
            ShowDraftBeerDocumentsCommand = new Command(() => closeAction(SettingsAndOperationsEnum.ShowDraftBeerDocuments));
            ShowTapInfoCommand = new Command(() => closeAction(SettingsAndOperationsEnum.ShowTapInfo));
            OpenForBottlingCommand = new Command(() => closeAction(SettingsAndOperationsEnum.OpenForBottling));
            InventariseLeftOversCommand = new Command(() => closeAction(SettingsAndOperationsEnum.InventariseLeftOvers));
            WithdrawalCommand = new Command(() => closeAction(SettingsAndOperationsEnum.Withdrawal));
            ShowWithdrawalDocumentsCommand = new Command(() => closeAction(SettingsAndOperationsEnum.ShowWithdrawalDocuments));
            ShowCommonMarkSalesInfoCommand = new Command(() => closeAction(SettingsAndOperationsEnum.ShowCommonMarkSalesInfo));
        }

        public ICommand ConnectingKegToTapCommand { get; }
        public ICommand ShowDraftBeerDocumentsCommand { get; }
        public ICommand ShowTapInfoCommand { get; }
        public ICommand OpenForBottlingCommand { get; }
        public ICommand InventariseLeftOversCommand { get; }
        public ICommand WithdrawalCommand { get; }
        public ICommand ShowWithdrawalDocumentsCommand { get; }
        public ICommand ShowCommonMarkSalesInfoCommand { get; }
    }
}
