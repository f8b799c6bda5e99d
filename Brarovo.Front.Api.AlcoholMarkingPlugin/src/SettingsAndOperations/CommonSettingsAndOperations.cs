/*
 * Holds the common setting and operation handlers, each tagged with a SettingOrOperation attribute
 * that ties it to an enum value. LoadAlcoholProducts asks for confirmation, runs the nomenclature
 * load and reports how many items came back. SetPeriodMinutesSyncNomenclature reads the current
 * period from config and prompts for a new one in 10..1440 through the base helper. It then writes
 * the value through UpdateConfig, keyed by the terminal's id and main-terminal flag. Both handlers
 * catch every exception, log it and show its message in an error popup instead of letting it
 * propagate.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.SettingsAndOperations
{
    /// <summary>
    /// Содержит все доступные общие настройки и операции.
    /// </summary>
    public class CommonSettingsAndOperations : BaseSettingsAndOperations
    {
        /// <summary>
        /// These are the handler-specific dependencies, kept apart from the base class's ui
        /// dependencies.
        /// </summary>
        private readonly ICommonSettingsAndOperationsDependencies deps;

        public CommonSettingsAndOperations(IBaseSettingsAndOperationsDependencies baseDeps, ICommonSettingsAndOperationsDependencies deps) : base(baseDeps)
        {
            this.deps = deps;
        }

        [SettingOrOperation(SettingsAndOperationsEnum.LoadAlcoholProducts)]
        public void LoadAlcoholProducts(IViewManager viewManager)
        {
            try
            {
                // Declining the confirmation logs the cancel and returns before any loading
                // starts.
                if (!viewManager.ShowOkCancelPopup(UIResources.Message, UIResources.LoadProductsAndVolumesConfirmation))
                {
                    deps.Log.Value.Info("LoadAlcoholProducts: cancelled by user.");
                    return;
                }

                // The count returned by the load is shown in the confirmation popup.
                var count = deps.NomenclatureSynchronizationManager.Value.LoadNomenclature();

                viewManager.ShowOkPopup(UIResources.Message, string.Format(UIResources.LoadProductsAndVolumesOk, count));
            }
            catch (NomenclatureGettingException ex)
            {
                // This catch must stay before the general one. Here the exception object itself is
                // logged, while the general handler logs only the text from ExceptionMessages.
                deps.Log.Value.Error("Error while handle loading nomenclature.", ex);
                viewManager.ShowErrorPopup(ex.Message);
            }
            catch (System.Exception ex)
            {
                deps.Log.Value.Error($"Error while LoadAlcoholProducts button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }


        [SettingOrOperation(SettingsAndOperationsEnum.PeriodMinutesSyncNomenclature)]
        public void SetPeriodMinutesSyncNomenclature(IViewManager viewManager)
        {
            try
            {
                var periodMinutesSyncNomenclature = deps.ConfigService.Value.GetConfig().PeriodMinutesSyncNomenclature;

                // For example, with a stored period of 60 the dialog opens with 60. Entering 5
                // shows a range error and asks again; entering 30 continues. A cancel leaves
                // config untouched.
                if (!TryInputNumberInRange(viewManager, UIResources.EnterPeriodMinutesSyncNomenclature,
                    periodMinutesSyncNomenclature, 10, 1440, out int inputPeriodMinutesSyncNomenclature))
                {
                    return;
                }

                // The lambda changes only PeriodMinutesSyncNomenclature on the actual config
                // object.
                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal), actual =>
                {
                    actual.PeriodMinutesSyncNomenclature = inputPeriodMinutesSyncNomenclature;
                }, false);

                // The old value logged here is the one read before the prompt.
                deps.Log.Value.Info($"PeriodMinutesSyncNomenclature changed from [{periodMinutesSyncNomenclature}] to [{inputPeriodMinutesSyncNomenclature}].");

                viewManager.ShowOkPopup(UIResources.Message, UIResources.PeriodMinutesSyncNomenclatureChanged);
            }
            catch (System.Exception ex)
            {
                deps.Log.Value.Error($"Error while SetPeriodMinutesSyncNomenclature button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }
    }
}
