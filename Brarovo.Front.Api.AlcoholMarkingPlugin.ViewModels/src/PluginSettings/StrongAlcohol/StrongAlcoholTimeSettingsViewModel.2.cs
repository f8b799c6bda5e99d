/*
 * Builds the commands of the time-based sub-tab of the strong alcohol settings. One command
 * changes the time control setting through the base class's ChangeSettingValueMethod. In its
 * callback, it starts or cancels the manager's sale-time check task according to the config flag.
 * Three other commands hand fixed SettingsAndOperationsEnum values for the interval and
 * notification settings to closeAction. The manager is resolved from the container only when that
 * callback first needs it.
 */
using System;
using System.Windows.Input;

using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Utilities;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.StrongAlcohol;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.StrongAlcohol
{
    /// <summary>
    /// Вью-модель, хранящая настройки для модуля алкогольной продукции.
    /// Вкладка "Крепкий алкоголь",
    /// Вложенная вкладка "По времени"
    /// </summary>
    internal sealed class StrongAlcoholTimeSettingsViewModel : ContentSettingsViewModelBase<IStrongAlcoholTimeSettingsViewModel>, IStrongAlcoholTimeSettingsViewModel
    {
        /// <summary>
        /// Lazy resolves the manager once and reuses it, so every start and cancel call reaches the
        /// same manager instance.
        /// </summary>
        private readonly Lazy<IStrongAlcoholSaleByTimeManager> strongAlcoholSaleByTimeManager
			= new Lazy<IStrongAlcoholSaleByTimeManager>(
				() => ContainerService.Instance.Resolve<IStrongAlcoholSaleByTimeManager>());

		public StrongAlcoholTimeSettingsViewModel(
            ConfigViewModel changedConfig,
            Action<string, string, string, Action<bool>> changeBoolSettingAction,
            Action<SettingsAndOperationsEnum?> closeAction)
            : base(changeBoolSettingAction)
        {

            ChangedConfig = changedConfig;

            // The string parameter given at execution goes to ChangeSettingValueMethod unchanged,
            // and the callback ignores its own argument.
            ChangeNeedStrongAlcoholSaleByTimeControlCommand = new Command<string>(
               parameters =>
               {
                   ChangeSettingValueMethod(
                               parameters,
                               _ =>
                               {
                                   // The branch follows whatever value the flag holds when the
                                   // callback runs. True calls
                                   // StartCheckStrongAlcoholSaleTimeTask, and false calls
                                   // CancelCheckStrongAlcoholSaleTimeTask. Each run makes exactly
                                   // one of the two calls regardless of earlier ones, so running
                                   // it again with the flag unchanged repeats the same call.
                                   if (ChangedConfig.IsNeedStrongAlcoholSaleByTimeControl)
                                       strongAlcoholSaleByTimeManager.Value.StartCheckStrongAlcoholSaleTimeTask();
                                   else
                                       strongAlcoholSaleByTimeManager.Value.CancelCheckStrongAlcoholSaleTimeTask();
                               });
               });

            SetStrongAlcoholSaleTimeIntervalCommand = new Command(() => closeAction(SettingsAndOperationsEnum.SetStrongAlcoholSaleTimeInterval));
            // These two commands send SetSaleTimeNotificationTime and
            // SetSaleTimeNotificationDisplayPeriodicity, names longer than the properties that
            // hold them.
            SetNotificationTimeCommand = new Command(() => closeAction(SettingsAndOperationsEnum.SetSaleTimeNotificationTime));
            SetNotificationDisplayPeriodicityCommand = new Command(() => closeAction(SettingsAndOperationsEnum.SetSaleTimeNotificationDisplayPeriodicity));
        }

        public IConfigViewModel ChangedConfig { get; }

        public ICommand ChangeNeedStrongAlcoholSaleByTimeControlCommand { get; }
        public ICommand SetStrongAlcoholSaleTimeIntervalCommand { get; }
        public ICommand SetNotificationTimeCommand { get; }
        public ICommand SetNotificationDisplayPeriodicityCommand { get; }
    }
}
