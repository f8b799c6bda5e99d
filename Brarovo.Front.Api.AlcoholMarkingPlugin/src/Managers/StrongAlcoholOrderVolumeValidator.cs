using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Managers
{
    /// <summary>
    /// Checks the strong alcohol volume of an order and notifies the operator
    /// about products with insufficient volume.
    /// </summary>
    public class StrongAlcoholOrderVolumeValidator
    {
        #region Fields

        /// <summary>
        /// Maximum number of product names shown verbatim in the volume notification.
        /// Beyond this limit the rest are summarised as "and N more products".
        /// </summary>
        internal const int MaxProductNamesInNotification = 5;

        private readonly IStrongAlcoholOrderVolumeValidatorDependencies _deps;
        private readonly AlcoholVolumeChecker _volumeChecker;

        // Notification session state (field-based — no static/global)
        private bool _hasShownInsufficientVolumeNotificationInCurrentSession;
        /// <summary>
        /// Null before the first call, so the first call for any order always starts a new session.
        /// </summary>
        private Guid? _notificationSessionOrderId;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the default AlcoholVolumeChecker; the second overload lets a caller supply its
        /// own checker.
        /// </summary>
        public StrongAlcoholOrderVolumeValidator(IStrongAlcoholOrderVolumeValidatorDependencies deps)
            : this(deps, new AlcoholVolumeChecker(new AlcoholVolumeCheckerDependencies()))
        {
        }

        public StrongAlcoholOrderVolumeValidator(
            IStrongAlcoholOrderVolumeValidatorDependencies deps,
            AlcoholVolumeChecker volumeChecker)
        {
            _deps = deps;
            _volumeChecker = volumeChecker;
        }

        #endregion

        #region Insufficient volume notification

        /// <summary>
        /// Checks the alcohol volume of the order and, when the check fails or some products
        /// have insufficient volume, notifies the operator.
        ///
        /// Guards:
        /// - config toggles
        /// - Storned-order guard
        /// - Session guard (once per order per session on order exit)
        /// - No insufficient products guard
        /// - Any failure is logged and never blocks
        /// </summary>
        // scenario: the validation scenario that triggered this call
        // config:   the plugin config (to avoid redundant fetch per scenario)
        public void HandleInsufficientVolume(IOrder order, IViewManager viewManager, ValidationScenario scenario, Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs.Config config)
        {
            // Every failure is caught and logged here, so this method never throws and never stops
            // the order flow that called it.
            try
            {
                // Session reset: adding an item or handling another order starts a new session.
                if (scenario == ValidationScenario.AddingItem || _notificationSessionOrderId != order.Id)
                {
                    // The reset runs before the config guards, so switching orders clears the flag
                    // even while notifications are turned off.
                    _hasShownInsufficientVolumeNotificationInCurrentSession = false;
                    _notificationSessionOrderId = order.Id;
                }

                // Guard 1: strong alcohol feature disabled
                if (!config.IsUseStrongAlcohol)
                    return;

                // Guard 2: insufficient volume notifications disabled
                if (!config.IsUseVolumeNotifications)
                    return;

                // Guard 3: storned order
                if (order.StornedOrderId != null && order.Status != OrderStatus.New)
                    return;

                // Session guard: scenarios other than adding, cooking start and changing show the notification once per session
                if (scenario != ValidationScenario.AddingItem && scenario != ValidationScenario.CookVoltageStarted && scenario != ValidationScenario.ChangingItem)
                {
                    // Adding, cooking start and changing show the message every time. Other
                    // scenarios, such as order exit, show it at most once per order until the next
                    // reset.
                    if (_hasShownInsufficientVolumeNotificationInCurrentSession)
                        return;
                }

                // A null result counts as a failed check, so the operator sees the check-failure
                // message rather than nothing.
                var checkResult = _volumeChecker.CheckAlcoholVolume(order) ?? AlcoholVolumeCheckResult.Failed;
                string message;
                if (!checkResult.IsChecked)
                {
                    message = UIResources.NotificationVolumeCheckFailed;
                    _deps.Log.Value.Warn(string.Format("Could not check alcohol volume for order ID: {0}, Order Number: {1}. Showing the check failure notification.", order.Id, order.Number));
                }
                else if (checkResult.InsufficientProductNames.Any())
                {
                    message = string.Format(
                        UIResources.NotificationVolumeInOrderTerminalProducts,
                        FormatProductNames(checkResult.InsufficientProductNames));
                    _deps.Log.Value.Warn(string.Format("Insufficient alcohol volume detected for order ID: {0}, Order Number: {1}, products: {2}", order.Id, order.Number, string.Join(", ", checkResult.InsufficientProductNames)));
                }
                else
                {
                    // All products have enough volume — no notification needed.
                    return;
                }

                ShowInsufficientVolumeModal(viewManager, scenario, message);

                // This is reached only when a message was built. The flag is set even if showing
                // it failed, because ShowInsufficientVolumeModal logs and swallows its own errors.
                _hasShownInsufficientVolumeNotificationInCurrentSession = true;
            }
            catch (Exception ex)
            {
                _deps.Log.Value.Error(string.Format("Error while validating order for scenario {0}: {1}", scenario, ex.Message), ex);
            }
        }

        /// <summary>
        /// Builds a human-readable product list for the volume notification.
        /// Shows up to <see cref="MaxProductNamesInNotification"/> names; any remainder is
        /// summarised as "and N more products".
        /// </summary>
        internal static string FormatProductNames(IReadOnlyList<string> productNames)
        {
            // Each name is wrapped in brackets. With 7 names, the first 5 are joined and the
            // overflow is 2. An empty list gives an empty string.
            var shown = string.Join(", ", productNames
                .Take(MaxProductNamesInNotification)
                .Select(x => "[" + x + "]"));

            // Zero or negative when there are 5 names or fewer; then only the joined names are
            // returned.
            var overflow = productNames.Count - MaxProductNamesInNotification;
            return overflow > 0
                ? string.Format(UIResources.AndMoreProducts, shown, overflow)
                : shown;
        }

        private void ShowInsufficientVolumeModal(IViewManager viewManager, ValidationScenario scenario, string message)
        {
            try
            {
                if (scenario == ValidationScenario.OrderExit)
                {
                    // During Order Exit (Save & Close), Editing API is not allowed.
                    _deps.PluginOperations.Value.AddErrorMessage(
                        message,
                        UIResources.NotificationStrongAlcoholPluginName);
                }
                else
                {
                    // With no view manager, the popup is shown through the third item of an
                    // order-editing session.
                    if (viewManager == null)
                    {
                        try
                        {
                            _deps.PluginOperations.Value.TryEditCurrentOrder(box =>
                            {
                                box.Item3.ShowOkPopup(UIResources.Warning, message);
                            });
                        }
                        catch (OperationCanceledException)
                        {
                            // If the editing session is cancelled, the message falls back to the
                            // same non-modal error message used at order exit.
                            _deps.PluginOperations.Value.AddErrorMessage(
                                message,
                                UIResources.NotificationStrongAlcoholPluginName);
                        }
                    }
                    else
                    {
                        viewManager.ShowOkPopup(UIResources.Warning, message);
                    }
                }
            }
            catch (Exception ex)
            {
                _deps.Log.Value.Error("Error while showing insufficient volume modal: " + ex.Message, ex);
            }
        }

        #endregion
    }
}
