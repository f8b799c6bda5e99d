/*
 * Backs the strong-alcohol sale-time settings page. One command toggles sale-by-time control
 * through the base's ChangeSettingValueMethod. Its completion callback reads ChangedConfig and
 * then starts or cancels the sale-time check task on the manager taken from the dependencies
 * object. The three remaining commands forward the sale interval, notification time and
 * notification periodicity settings through the base class's InvokeSettingsOperation.
 */
using System;
using System.Windows.Input;
using JetBrains.Annotations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.StrongAlcohol;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.StrongAlcohol
{
    [UsedImplicitly]
    internal sealed class StrongAlcoholTimeSettingsViewModel : ContentSettingsViewModelBase<IStrongAlcoholTimeSettingsViewModel>,
                                                               IStrongAlcoholTimeSettingsViewModel
    {
        /// <summary>
        /// The field keeps the dependencies beyond construction. The toggle callback captures the
        /// constructor parameter instead, which refers to the same object.
        /// </summary>
        private readonly IStrongAlcoholTimeSettingsViewModelDependencies deps;

        /// <summary>
        /// This constructor builds the default StrongAlcoholTimeSettingsViewModelDependencies and
        /// delegates to the full constructor, so both paths run identical setup.
        /// </summary>
        public StrongAlcoholTimeSettingsViewModel(ConfigViewModel changedConfig,
                                                  Action<string, string, string, Action<bool>> changeBoolSettingAction,
                                                  Action<SettingsAndOperationsEnum?> closeAction)
            : this(changedConfig, changeBoolSettingAction, closeAction, new StrongAlcoholTimeSettingsViewModelDependencies())
        {
        }

        /// <summary>
        /// It accepts any IStrongAlcoholTimeSettingsViewModelDependencies, so a caller can supply
        /// its own sale-by-time manager instead of the default one.
        /// </summary>
        public StrongAlcoholTimeSettingsViewModel(ConfigViewModel changedConfig,
                                                  Action<string, string, string, Action<bool>> changeBoolSettingAction,
                                                  Action<SettingsAndOperationsEnum?> closeAction,
                                                  IStrongAlcoholTimeSettingsViewModelDependencies deps) : base(changeBoolSettingAction)
        {
            this.deps = deps;
            ChangedConfig = changedConfig;

            // The string command parameter goes straight to ChangeSettingValueMethod. The callback
            // ignores newValue and instead reads IsNeedStrongAlcoholSaleByTimeControl from
            // ChangedConfig, so the start or cancel choice follows the config as it stands when
            // the callback runs. The manager is reached through .Value only at that moment, not
            // during construction.
            ChangeNeedStrongAlcoholSaleByTimeControlCommand = new Command<string>(parameters => ChangeSettingValueMethod(
                                                                                      parameters,
                                                                                      newValue =>
                                                                                      {
                                                                                          // A true value starts the sale-time check task and a
                                                                                          // false value cancels it. Each toggle calls the
                                                                                          // manager again, with no check here of whether the
                                                                                          // task is already running.
                                                                                          if (ChangedConfig.IsNeedStrongAlcoholSaleByTimeControl)
                                                                                              deps.StrongAlcoholSaleByTimeManager.Value.StartCheckStrongAlcoholSaleTimeTask();
                                                                                          else
                                                                                              deps.StrongAlcoholSaleByTimeManager.Value.CancelCheckStrongAlcoholSaleTimeTask();
                                                                                      }));

            // These three commands take no parameter and only forward their enum value and title
            // with the shared close callback.
            SetStrongAlcoholSaleTimeIntervalCommand = new Command(() => InvokeSettingsOperation(closeAction,
                                                                                               SettingsAndOperationsEnum.StrongAlcoholSaleTimeInterval,
                                                                                               UIResources.SaleTime));

            SetNotificationTimeCommand = new Command(() => InvokeSettingsOperation(closeAction,
                                                                                   SettingsAndOperationsEnum.StrongAlcoholNotificationTimeInterval,
                                                                                   UIResources.NotificationInterval));

            SetNotificationDisplayPeriodicityCommand = new Command(() => InvokeSettingsOperation(closeAction,
                                                                                                 SettingsAndOperationsEnum.StrongAlcoholNotificationDisplayPeriodicity,
                                                                                                 UIResources.NotificationPeriodicity));
        }


        public IConfigViewModel ChangedConfig { get; }

        public ICommand ChangeNeedStrongAlcoholSaleByTimeControlCommand { get; }

        public ICommand SetStrongAlcoholSaleTimeIntervalCommand { get; }

        public ICommand SetNotificationTimeCommand { get; }

        public ICommand SetNotificationDisplayPeriodicityCommand { get; }
    }
}
