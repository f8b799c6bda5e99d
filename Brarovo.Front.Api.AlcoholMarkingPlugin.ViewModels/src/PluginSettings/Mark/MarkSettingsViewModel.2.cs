/*
 * Builds the commands of the marked goods tab. One command shows common mark sales information,
 * and two open the INN and certificate name settings. Each does so by passing a constant
 * SettingsAndOperationsEnum value to closeAction. The config view model is stored and exposed
 * unchanged.
 */
using System;
using System.Windows.Input;

using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.Mark;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.Mark
{
    /// <summary>
    /// Вью-модель, хранящая настройки для модуля алкогольной продукции.
    /// Вкладка "Операции с маркированным товаром".
    /// </summary>
    internal sealed class MarkSettingsViewModel : ContentSettingsViewModelBase<IMarkSettingsViewModel>, IMarkSettingsViewModel
    {
        public MarkSettingsViewModel(
            ConfigViewModel changedConfig,
            Action<string, string, string, Action<bool>> changeBoolSettingAction,
            Action<SettingsAndOperationsEnum?> closeAction)
            : base(changeBoolSettingAction)
        {
            ChangedConfig = changedConfig;

            ShowCommonMarkSalesInfoCommand = new Command(() => closeAction(SettingsAndOperationsEnum.ShowCommonMarkSalesInfo));
            // The property names repeat those of the light alcohol tab, but the values sent here
            // are SetMarkInn and SetMarkCertificateName. This keeps the INN and certificate
            // requests of this tab distinct from SetInn and SetCertificateName.
            SetInnCommand = new Command(() => closeAction(SettingsAndOperationsEnum.SetMarkInn));
            SetCertificateNameCommand = new Command(() => closeAction(SettingsAndOperationsEnum.SetMarkCertificateName));
        }

        public IConfigViewModel ChangedConfig { get; }

        public ICommand ShowCommonMarkSalesInfoCommand { get; }
        public ICommand SetInnCommand { get; }
        public ICommand SetCertificateNameCommand { get; }
    }
}
