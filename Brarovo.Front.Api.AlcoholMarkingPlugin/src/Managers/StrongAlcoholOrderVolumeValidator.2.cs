/*
 * Warns the cashier when AlcoholVolumeChecker reports that an order lacks enough strong alcohol
 * volume. Order exit and print-state changes warn every time; other scenarios warn only if no
 * warning has been shown since the last terminal start. On order exit it adds an error message
 * instead of showing a popup. Errors are logged rather than thrown to the caller.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Managers
{
    internal class StrongAlcoholOrderVolumeValidator
    {
        private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

        private readonly AlcoholVolumeChecker volumeChecker = new AlcoholVolumeChecker();

        /// <summary>
        /// Reset only by the TerminalStart scenario, and set after any warning, including those for
        /// scenarios that always warn.
        /// </summary>
        private bool hasShownInsufficientVolumeNotificationInCurrentSession;

        public void HandleInsufficientVolume(IOrder order, IViewManager viewManager, ValidationScenario scenario, Core.LocalConfigs.Config config)
        {
            try
            {
                if (!config.IsUseStrongAlcohol)
                    return;

                if (scenario == ValidationScenario.TerminalStart)
                    hasShownInsufficientVolumeNotificationInCurrentSession = false;

                // Example: after a TerminalStart warning, a later insufficient order in another
                // scenario is skipped, while OrderExit still warns.
                var shouldShowNotification = !volumeChecker.HasSufficientAlcoholVolume(order) && (scenario == ValidationScenario.OrderExit || scenario == ValidationScenario.StateChangePrint || !hasShownInsufficientVolumeNotificationInCurrentSession);

                if (shouldShowNotification)
                {
                    ShowInsufficientVolumeModal(viewManager, scenario);
                    // Set even when showing the warning failed, because
                    // ShowInsufficientVolumeModal catches its own errors.
                    hasShownInsufficientVolumeNotificationInCurrentSession = true;
                    log.Value.Warn($"Insufficient alcohol volume detected for order ID: {order.Id}, Order Number: {order.Number}");
                }
            }
            catch (Exception ex)
            {
                log.Value.Error($"Error while validating order for scenario {scenario}: {ex.Message}", ex);
            }
        }

        private void ShowInsufficientVolumeModal(IViewManager viewManager, ValidationScenario scenario)
        {
            try
            {
                // Without a view manager, the popup is shown through the order-editing callback
                // using the callback argument's Item3.
                if (scenario == ValidationScenario.OrderExit)
                {
                    PluginContext.Operations.AddErrorMessage(UIResources.NotificationVolumeInOrderTerminal, UIResources.NotificationStrongAlcoholPluginName);
                }
                else if (viewManager == null)
                {
                    PluginContext.Operations.TryEditCurrentOrder(x =>
                    {
                        x.Item3.ShowOkPopup(UIResources.Warning, UIResources.NotificationVolumeInOrderTerminal);
                    });
                }
                else
                {
                    viewManager.ShowOkPopup(UIResources.Warning, UIResources.NotificationVolumeInOrderTerminal);
                }
            }
            catch (Exception ex)
            {
                log.Value.Error($"Error while showing insufficient volume modal: {ex.Message}", ex);
            }
        }
    }
}
