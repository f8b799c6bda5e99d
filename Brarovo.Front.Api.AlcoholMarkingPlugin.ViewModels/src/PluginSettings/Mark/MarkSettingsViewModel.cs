/*
 * Backs the mark settings page. It exposes the edited configuration and three commands. Each
 * command forwards the close callback, a SettingsAndOperationsEnum value and a localized title to
 * the base class's InvokeSettingsOperation, and the bool-setting callback is handed to the base
 * untouched.
 */
using System;
using System.Windows.Input;
using JetBrains.Annotations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.Mark;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.Mark
{
    [UsedImplicitly]
    internal sealed class MarkSettingsViewModel : ContentSettingsViewModelBase<IMarkSettingsViewModel>, IMarkSettingsViewModel
    {
        public MarkSettingsViewModel(ConfigViewModel changedConfig,
                                     Action<string, string, string, Action<bool>> changeBoolSettingAction,
                                     Action<SettingsAndOperationsEnum?> closeAction) : base(changeBoolSettingAction)
        {
            ChangedConfig = changedConfig;

            // This uses the Cheques title, whereas the main operations page passes the same enum
            // value with ChequesOsu.
            ShowCommonMarkSalesInfoCommand = new Command(() => InvokeSettingsOperation(closeAction, SettingsAndOperationsEnum.OperationMarkCommonSalesInfoTitle, UIResources.Cheques));

            SetInnCommand = new Command(() => InvokeSettingsOperation(closeAction, SettingsAndOperationsEnum.MarkInn, UIResources.Inn));

            SetCertificateNameCommand = new Command(() => InvokeSettingsOperation(closeAction, SettingsAndOperationsEnum.MarkCertificateName, UIResources.Certificate));
        }


        /// <summary>
        /// The property is typed as IConfigViewModel, so bindings through the interface see only
        /// that contract, even though the constructor requires the concrete ConfigViewModel.
        /// </summary>
        public IConfigViewModel ChangedConfig { get; }

        public ICommand ShowCommonMarkSalesInfoCommand { get; }

        public ICommand SetInnCommand { get; }

        public ICommand SetCertificateNameCommand { get; }
    }
}
