/*
 * Settings view model for the light alcohol section. Most of its commands forward the caller's
 * close callback, one fixed operation value and a localized title to the base
 * InvokeSettingsOperation. These cover INN, KPP, FIAS id, the certificate, exchange and storage
 * intervals, the V3/V4 addresses and the rounding discount. One command differs: it changes
 * UseVersionWithLoadTTK through the base ChangeSettingValueMethod and, if the config reports the
 * last setting saved, clears tap volumes and products through a database dependency and logs this.
 * The dependencies are either created by default or injected.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.LightAlcohol
{
    using System;
    using System.Windows.Input;
    using Core;
    using Core.Common;
    using Data.Interfaces.Enums;
    using Dependencies;
    using Localization;
    using ViewModels.Dependencies;
    using ViewModels.Interfaces.PluginSettings;
    using ViewModels.Interfaces.PluginSettings.LightAlcohol;

    internal sealed class LightAlcoholSettingsViewModel : ContentSettingsViewModelBase<ILightAlcoholSettingsViewModel>,
        ILightAlcoholSettingsViewModel
    {
        /// <summary>
        /// The same object as the constructor parameter; the TTK lambda refers to that parameter,
        /// which shadows this field inside the constructor.
        /// </summary>
        private readonly ILightAlcoholSettingsViewModelDependencies deps;

        /// <summary>
        /// Chains to the full constructor with a freshly created dependency set, so each instance
        /// built this way gets its own LightAlcoholSettingsViewModelDependencies.
        /// </summary>
        public LightAlcoholSettingsViewModel(
            ConfigViewModel changedConfig,
            Action<string, string, string, Action<bool>> changeBoolSettingAction,
            Action<SettingsAndOperationsEnum?> closeAction) :
            this(
                changedConfig,
                changeBoolSettingAction,
                closeAction,
                new LightAlcoholSettingsViewModelDependencies())
        {
        }

        /// <summary>
        /// Taking an ILightAlcoholSettingsViewModelDependencies lets callers supply their own
        /// keg/tap database operations in place of the default set.
        /// </summary>
        public LightAlcoholSettingsViewModel(
            ConfigViewModel changedConfig,
            Action<string, string, string, Action<bool>> changeBoolSettingAction,
            Action<SettingsAndOperationsEnum?> closeAction,
            ILightAlcoholSettingsViewModelDependencies deps)
            : base(changeBoolSettingAction)
        {
            this.deps = deps;
            ChangedConfig = changedConfig;
            // The string parameter comes from the view binding and goes to
            // ChangeSettingValueMethod together with a callback that ignores its own argument.
            ChangeUseVersionWithLoadTTKCommand = new Command<string>((parameters) => ChangeSettingValueMethod(
                parameters,
                _ =>
                {
                    // The check is read from the captured config when the callback runs. If the
                    // change was not saved, the stored tap volumes and products stay untouched.
                    if (changedConfig.IsLastSettingSaved)
                    {
                        // The database dependency is reached through .Value on each run of the
                        // callback, not at construction time.
                        deps.KegTapAndAmountDbOperations.Value.ClearTapsVolumesAndProducts();
                        // The message names the setting via nameof, so a property rename keeps the
                        // log text in step.
                        PluginButtonPressLogger.LogSettingAction(
                            $"{nameof(IConfigViewModel.UseVersionWithLoadTTK)} changed in the settings window: taps volumes and products are cleared.");
                    }
                }));
            // From here on every command uses the fixed-operation pattern; only the enum value and
            // the UIResources title differ.
            SetInnCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.LightAlcoholSetInnOperation,
                UIResources.Inn));
            SetKppCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.LightAlcoholSetKppOperation,
                UIResources.Kpp));
            SetFiasIdCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.LightAlcoholSetFiasIdOperation,
                UIResources.FiasId));
            SetCertificateNameCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.LightAlcoholSetCertificateNameOperation,
                UIResources.Certificate));
            SetPeriodMinutesChestnyZnakDataExchangeCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.LightAlcoholSetPeriodMinutesChestnyZnakDataExchangeOperation,
                UIResources.ExchangeInterval));
            SetStorageDaysLimitCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.LightAlcoholStorageDaysLimitOperation,
                UIResources.CleanDbInterval));
            // The V3 and V4 address commands are separate operations, each with its own short
            // title.
            SetChestnyZnakAddressV3Command = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.LightAlcholSetChestnyZnakAddressV3Operation,
                UIResources.ChestnyZnakAddressV3Short));
            SetChestnyZnakAddressV4Command = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.LightAlcholSetChestnyZnakAddressV4Operation,
                UIResources.ChestnyZnakAddressV4Short));
            SetRoundingDiscountCommand = new Command(() => InvokeSettingsOperation(
                closeAction,
                SettingsAndOperationsEnum.LightAlcoholSetRoundingDiscountOperation,
                UIResources.ChooseDiscount));
        }

        public IConfigViewModel ChangedConfig { get; }
        public ICommand ChangeUseVersionWithLoadTTKCommand { get; }
        public ICommand SetInnCommand { get; }
        public ICommand SetKppCommand { get; }
        public ICommand SetFiasIdCommand { get; }
        public ICommand SetCertificateNameCommand { get; }
        public ICommand SetPeriodMinutesChestnyZnakDataExchangeCommand { get; }
        public ICommand SetStorageDaysLimitCommand { get; }
        public ICommand SetChestnyZnakAddressV3Command { get; }
        public ICommand SetChestnyZnakAddressV4Command { get; }
        public ICommand SetRoundingDiscountCommand { get; }
    }
}
