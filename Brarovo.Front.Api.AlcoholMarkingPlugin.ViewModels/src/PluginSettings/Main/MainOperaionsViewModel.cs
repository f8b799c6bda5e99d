/*
 * Builds the main operations page of the plugin settings from eight parameterless commands. When
 * executed, each command calls the base class's InvokeSettingsOperation with the shared close
 * callback, one SettingsAndOperationsEnum value and a localized title from UIResources. The class
 * keeps no state beyond these commands. The bool-setting callback goes straight to the base
 * constructor.
 */
using System;
using System.Windows.Input;
using JetBrains.Annotations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.Main;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.Main
{
    [UsedImplicitly]
    internal sealed class MainOperaionsViewModel : ContentSettingsViewModelBase<IMainOperaionsViewModel>, IMainOperaionsViewModel
    {
        /// <summary>
        /// Both callbacks are only captured here. closeAction is not used until a command executes,
        /// and changeBoolSettingAction is passed to the base unchanged.
        /// </summary>
        public MainOperaionsViewModel(Action<string, string, string, Action<bool>> changeBoolSettingAction,
                                      Action<SettingsAndOperationsEnum?> closeAction) : base(changeBoolSettingAction)
        {
            // Every lambda captures the same closeAction, so the commands differ only in the enum
            // value and title they pass.
            ConnectingKegToTapCommand = new Command(() => InvokeSettingsOperation(closeAction, SettingsAndOperationsEnum.OperationDraftBeerConnectKegToTap, UIResources.ConnectKegToTap));

            ShowDraftBeerDocumentsCommand = new Command(() => InvokeSettingsOperation(closeAction, SettingsAndOperationsEnum.OperationDraftBeerDocumentsInfo, UIResources.Documents));

            ShowTapInfoCommand = new Command(() => InvokeSettingsOperation(closeAction, SettingsAndOperationsEnum.OperationDraftBeerTapInfo, UIResources.Taps));

            OpenForBottlingCommand = new Command(() => InvokeSettingsOperation(closeAction, SettingsAndOperationsEnum.OperationStrongAlcoholOpenForBottling, UIResources.OpenForBottling));

            InventariseLeftOversCommand = new Command(() => InvokeSettingsOperation(closeAction, SettingsAndOperationsEnum.OperationStrongAlcoholInventariseLeftOvers, UIResources.InventariseLeftovers));

            WithdrawalCommand = new Command(() => InvokeSettingsOperation(closeAction, SettingsAndOperationsEnum.OperationMarkWithdrawal, UIResources.WithdrawalTitle));

            // This command and ShowDraftBeerDocumentsCommand share the UIResources.Documents
            // title, so only the enum value tells them apart.
            ShowWithdrawalDocumentsCommand = new Command(() => InvokeSettingsOperation(closeAction, SettingsAndOperationsEnum.OperationMarkWithdrawalDocuments, UIResources.Documents));

            // This uses the same enum value as MarkSettingsViewModel's sales-info command, but
            // with the ChequesOsu title instead of Cheques.
            ShowCommonMarkSalesInfoCommand = new Command(() => InvokeSettingsOperation(closeAction, SettingsAndOperationsEnum.OperationMarkCommonSalesInfoTitle, UIResources.ChequesOsu));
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
