/*
 * Provides two operator actions, each marked with a SettingOrOperation attribute: a confirmed
 * manual nomenclature load, and a prompt that changes the nomenclature sync period in minutes.
 * Both log the button press first and report the outcome in a popup. Both catch every exception so
 * that it surfaces as an error popup and a log entry instead of propagating. The period action
 * reads the config, asks until the value passes validation, and only then saves the changed
 * config.
 */
using System;

using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.SettingsAndOperations
{
    public class CommonSettingsAndOperations : BaseSettingsAndOperations
    {
        #region Public and private methods

        /// <summary>
        /// Ручная синхронизация номенклатуры.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.ManualNomenclatureSync)]
        public void LoadAlcoholProducts(IViewManager viewManager)
        {   
            try
            {
                log.Value.Info($"Pressed \"{UIResources.Load}\".");
                // Cancelling the confirmation returns before anything is loaded.
                if (!viewManager.ShowOkCancelPopup(UIResources.Message, UIResources.LoadProductsAndVolumesConfirmation))
                {
                    return;
                }

                // Whatever LoadNomenclature returns is inserted into the success message format.
                var newProducts = nomenclatureSynchronizationManager.Value.LoadNomenclature();

                viewManager.ShowOkPopup(UIResources.Message, string.Format(UIResources.LoadProductsAndVolumesOk, newProducts));
            }
            catch (NomenclatureGettingException e)
            {
                // NomenclatureGettingException is caught ahead of the general handler, so its
                // message is shown as is and the exception object itself is logged. Other
                // exceptions are logged only as ExceptionMessages text.
                viewManager.ShowErrorPopup(e.Message);
                log.Value.Error("Error while handle loading nomenclature.", e);
            }
            catch (Exception e)
            {
                log.Value.Error("Error while LoadAlcoholProducts button: " + e.ExceptionMessages());
                viewManager.ShowErrorPopup(e.Message);
            }
        }
        
        [SettingOrOperation(SettingsAndOperationsEnum.SetMinutesSyncNomenclature)]
        public void SetPeriodMinutesSyncNomenclature(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.PeriodMinutesSyncNomenclature}\".");
                var config = configService.Value.GetConfig();
                var previousMinutesValue = config.PeriodMinutesSyncNomenclature;

                // minutes stays null until an accepted value arrives, which keeps the loop
                // running.
                int? minutes = null;
                while (!minutes.HasValue)
                {
                    // previousMinutesValue is passed on every round, not the rejected entry.
                    var numberResult = viewManager.ShowInputDialog(
                        UIResources.EnterPeriodMinutesSyncNomenclature,
                        InputDialogTypes.NumberNonNegative,
                        previousMinutesValue) as NumberInputDialogResult;
                    // A null from the as cast, whether the dialog returned null or another result
                    // type, leaves without saving.
                    if (numberResult == null)
                    {
                        return;
                    }
                    // Values below 10 are rejected. Entering 5 logs and shows the validation error
                    // formatted with 5 and 10, then the dialog reappears. Entering 15 sets minutes
                    // to 15 and ends the loop.
                    if (numberResult.Number < 10)
                    {
                        log.Value.Error(string.Format(UIResources.ErrorPeriodMinutesSyncNomenclatureValidation, numberResult.Number, 10));
                        viewManager.ShowErrorPopup(string.Format(UIResources.ErrorPeriodMinutesSyncNomenclatureValidation, numberResult.Number, 10));
                    }
                    else
                    {
                        minutes = numberResult.Number;
                    }
                }

                // The config is written only after a valid value. The log then records the old and
                // new values, for example from [30] to [15].
                config.PeriodMinutesSyncNomenclature = minutes.Value;
                configService.Value.SaveConfig(config);
                viewManager.ShowOkPopup(UIResources.Message, UIResources.PeriodMinutesSyncNomenclatureChanged);
                log.Value.Info($"PeriodMinutesSyncNomenclature changed from [{previousMinutesValue}] to [{minutes}].");
            }
            catch (Exception e)
            {
                log.Value.Error("Error while SetPeriodMinutesSyncNomenclature button: " + e.ExceptionMessages());
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Resolved from the container on first Value access, like the base class services.
        /// </summary>
        private readonly Lazy<IConfigService> configService =
            new Lazy<IConfigService>(ContainerService.Instance.Resolve<IConfigService>);
        
        private readonly Lazy<INomenclatureSynchronizationManager> nomenclatureSynchronizationManager = 
            new Lazy<INomenclatureSynchronizationManager>(ContainerService.Instance.Resolve<INomenclatureSynchronizationManager>);
        
        #endregion
    }
}
