/*
 * Builds the two commands of the withdrawal sub-tab under marked goods. Each passes a constant
 * SettingsAndOperationsEnum value to closeAction, and the bool-setting delegate is passed only to
 * the base class.
 */
using System;
using System.Windows.Input;

using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.Mark;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.Mark
{
    /// <summary>
    /// Вью-модель, хранящая настройки для модуля алкогольной продукции.
    /// Вкладка "Операции с маркированным товаром", вложенная вкладка "Вывод из оборота".
    /// </summary>
    internal sealed class WithdrawalSettingsViewModel : ContentSettingsViewModelBase<IWithdrawalSettingsViewModel>, IWithdrawalSettingsViewModel
    {
        public WithdrawalSettingsViewModel(
            Action<string, string, string, Action<bool>> changeBoolSettingAction,
            Action<SettingsAndOperationsEnum?> closeAction)
            : base(changeBoolSettingAction)
        {
            // The main operations tab sends the same two values from its commands of the same
            // names, so the delegate cannot tell which tab a request came from.
            WithdrawalCommand = new Command(() => closeAction(SettingsAndOperationsEnum.Withdrawal));
            ShowWithdrawalDocumentsCommand = new Command(() => closeAction(SettingsAndOperationsEnum.ShowWithdrawalDocuments));
        }

        public ICommand WithdrawalCommand { get; }
        public ICommand ShowWithdrawalDocumentsCommand { get; }
    }
}
