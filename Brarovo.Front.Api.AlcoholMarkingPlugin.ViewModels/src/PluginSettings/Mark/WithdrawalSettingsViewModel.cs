/*
 * Backs the withdrawal settings page with two parameterless commands and no configuration
 * property. Executing either command passes the close callback, a withdrawal enum value and a
 * localized title to the base class's InvokeSettingsOperation.
 */
using System;
using System.Windows.Input;
using JetBrains.Annotations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.Mark;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.Mark
{
    [UsedImplicitly]
    internal sealed class WithdrawalSettingsViewModel : ContentSettingsViewModelBase<IWithdrawalSettingsViewModel>,
                                                        IWithdrawalSettingsViewModel
    {
        /// <summary>
        /// Unlike the mark and strong-alcohol settings view models, this constructor takes no
        /// ConfigViewModel, so this page exposes no configuration.
        /// </summary>
        public WithdrawalSettingsViewModel(Action<string, string, string, Action<bool>> changeBoolSettingAction,
                                           Action<SettingsAndOperationsEnum?> closeAction) : base(changeBoolSettingAction)
        {
            WithdrawalCommand = new Command(() => InvokeSettingsOperation(closeAction, SettingsAndOperationsEnum.OperationMarkWithdrawal, UIResources.WithdrawalTitle));

            // This is titled DocumentsInfo here, while the main operations page passes the same
            // enum value under the shorter Documents title.
            ShowWithdrawalDocumentsCommand = new Command(() => InvokeSettingsOperation(closeAction, SettingsAndOperationsEnum.OperationMarkWithdrawalDocuments, UIResources.DocumentsInfo));
        }

        public ICommand WithdrawalCommand { get; }

        public ICommand ShowWithdrawalDocumentsCommand { get; }
    }
}
