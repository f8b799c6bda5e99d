/*
 * Builds the commands of the light alcohol settings tab. One command changes the
 * UseVersionWithLoadTTK setting through the base class's ChangeSettingValueMethod. In the callback
 * it supplies, it clears the per-tap volume and product data held by the keg, tap and amount
 * operations. Every other command hands one fixed SettingsAndOperationsEnum value to closeAction.
 * The database operations object is resolved from the container lazily, the first time that
 * callback runs, so creating the view model does not touch the container.
 */
using System;
using System.Windows.Input;

using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Utilities;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.LightAlcohol;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.LightAlcohol
{
    /// <summary>
    /// Вью-модель, хранящая настройки для модуля алкогольной продукции.
    /// Вкладка "Слабоалкогольная продукция".
    /// </summary>
    internal sealed class LightAlcoholSettingsViewModel : ContentSettingsViewModelBase<ILightAlcoholSettingsViewModel>, ILightAlcoholSettingsViewModel
    {
        /// <summary>
        /// Lazy in its default mode resolves once and shares the instance with every later call,
        /// even across threads. If Resolve throws, the same exception is cached and rethrown on
        /// each later access of Value.
        /// </summary>
        private readonly Lazy<IKegTapAndAmountDbOperations> kegTapAndAmountDbOperations
			= new Lazy<IKegTapAndAmountDbOperations>(
				() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());

		public LightAlcoholSettingsViewModel(
            ConfigViewModel changedConfig,
            Action<string, string, string, Action<bool>> changeBoolSettingAction,
            Action<SettingsAndOperationsEnum?> closeAction)
            : base(changeBoolSettingAction)
        {
            ChangedConfig = changedConfig;

            // The string parameter given at execution is passed unchanged to
            // ChangeSettingValueMethod, and this class never inspects it.
            ChangeUseVersionWithLoadTTKCommand = new Command<string>(
                parameters =>
                {
                    ChangeSettingValueMethod(
                                parameters,
                                _ =>
                                {
                                    // При изменении настройки "Использовать выгрузку имеющихся остатков ТТК"
                                    // происходит очистка настроек продуктов для отдельных кранов, так как у этих настроек
                                    // в зависимости от выбранного значения будет разная структура данных
                                    kegTapAndAmountDbOperations.Value.ClearTapsVolumesAndProducts();
                                });
                });

            // Each of these commands sends one constant value. The INN and certificate commands
            // differ from those on the marked goods tab, which sends SetMarkInn and
            // SetMarkCertificateName instead.
            SetInnCommand = new Command(() => closeAction(SettingsAndOperationsEnum.SetInn));
            SetKppCommand = new Command(() => closeAction(SettingsAndOperationsEnum.SetKpp));
            SetFiasIdCommand = new Command(() => closeAction(SettingsAndOperationsEnum.SetFiasId));
            SetCertificateNameCommand = new Command(() => closeAction(SettingsAndOperationsEnum.SetCertificateName));
            SetPeriodMinutesChestnyZnakDataExchangeCommand = new Command(() => closeAction(SettingsAndOperationsEnum.SetPeriodMinutesChestnyZnakDataExchange));
            SetStorageDaysLimitCommand = new Command(() => closeAction(SettingsAndOperationsEnum.SetStorageDaysLimit));
            SetChestnyZnakAddressV3Command = new Command(() => closeAction(SettingsAndOperationsEnum.SetChestnyZnakAddressV3));
            SetChestnyZnakAddressV4Command = new Command(() => closeAction(SettingsAndOperationsEnum.SetChestnyZnakAddressV4));
            SetRoundingDiscountCommand = new Command(() => closeAction(SettingsAndOperationsEnum.SetRoundingDiscount));
        }

        /// <summary>
        /// UseVersionWithLoadTTK, which is toggled here, is the flag the draught beer tab reads
        /// when it chooses its nomenclature operation.
        /// </summary>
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
