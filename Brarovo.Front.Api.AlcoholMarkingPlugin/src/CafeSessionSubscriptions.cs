/*
 * Reacts to cafe session opening and closing notifications by running marking-related jobs: direct
 * OSU document submission, then either an expired-certificate notice (opening) or cocktail volume
 * write-off, packed beer EGAIS write-off acts and an excise stamp status upload (closing). Every
 * step except the final excise stamp call catches its own exceptions, so a failure is logged and
 * reported while the later steps still run. OSU submission takes one of three paths depending on
 * the exchange manager and on whether a view manager is present. Background OSU sending is tracked
 * in one shared task under a lock, so a new submission is skipped while the previous one is
 * unfinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.CommonMark;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    internal sealed class CafeSessionSubscriptions : IDisposable
    {
        /// <summary>
        /// Holds both notification subscriptions; disposing it in Dispose stops all further session
        /// handling.
        /// </summary>
        private readonly CompositeDisposable subscriptions;
        private readonly ICafeSessionSubscribtionsDependencies deps;
        /// <summary>
        /// Stores the ContinueWith continuation rather than the sending task itself, so it counts
        /// as running until HandleOsuSendingCompleted has also finished.
        /// </summary>
        private Task backgroundOsuSendingTask;
        /// <summary>
        /// Guards reads and writes of backgroundOsuSendingTask, which can be replaced from a
        /// thread-pool continuation.
        /// </summary>
        private readonly object osuSendingSync = new object();

        public CafeSessionSubscriptions(ICafeSessionSubscribtionsDependencies deps)
        {
            this.deps = deps;
            // Only Item2 of each notification is used, as the view manager; it may be null, and
            // the handlers then avoid showing windows.
            subscriptions = new CompositeDisposable
            {
                deps.Notifications.Value.CafeSessionOpening.Subscribe(obj => OnCafeSessionOpening(obj.Item2)),
                deps.Notifications.Value.CafeSessionClosing.Subscribe(obj => OnCafeSessionClosing(obj.Item2))
            };
        }

        private void OnCafeSessionOpening(IViewManager vm)
        {
            deps.Log.Value.Info("Started OnCafeSessionOpening");
            // OSU submission runs before the certificate notice; each catches its own errors, so
            // one failing does not stop the other.
            SubmitDirectOsuDocuments(vm, UIResources.CafeSessionOpeningCreationOsuDocumentPleaseWait);
            NotifiedExpiredCertificates();
        }

        internal void OnCafeSessionClosing(IViewManager vm)
        {
            deps.Log.Value.Info("Started OnCafeSessionClosing");
            // Closing runs OSU submission, cocktail write-off, packed beer acts and excise stamp
            // upload in sequence; only the last one is not wrapped in a try/catch here.
            SubmitDirectOsuDocuments(vm, UIResources.CafeSessionCloseingCreationOsuDocumentPleaseWait);
            CreateCocktailsVolumesWriteOffAct();
            CreatePackedBeerEgaisWriteOffActsOnCageSessionClosing(vm);
            deps.StrongAlcoholOperations.Value.SendAllUnsentExciseStampsStatusToServer();
        }

        internal void SubmitDirectOsuDocuments(IViewManager vm, string waitMessage)
        {
            try
            {
                // With the config flag off, nothing is sent and no window is shown.
                if (!deps.ConfigService.Value.GetConfig().IsUseDirectOsuDocumentSubmission)
                    return;

                // A sender that reports progress gets the progress-aware path; otherwise
                // CreateOsuDocuments runs synchronously, directly without a view manager or inside
                // a blocking wait window with one.
                if (deps.ChestnyZnakExchangeManager.Value is IOsuDocumentsSender osuDocumentsSender)
                {
                    // A window may be shown only when a view manager was supplied.
                    SubmitDirectOsuDocumentsWithProgress(osuDocumentsSender, vm != null, waitMessage);
                }
                else if (vm == null)
                {
                    deps.ChestnyZnakExchangeManager.Value.CreateOsuDocuments();
                }
                else
                {
                    deps.WindowsShower.Value.Show(new SyncDoActionViewModel(UIResources.DirectOsuDocumentSubmission, UIResources.ErrorWhileOsuDocumentSending, deps.ChestnyZnakExchangeManager.Value.CreateOsuDocuments, waitMessage));
                }
            }
            catch (Exception e)
            {
                deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorWhileOsuDocumentSending, UIResources.NotificationCommonMarkPluginName);
                deps.Log.Value.Error($"Error while OnCafeSessionClosing: {e.ExceptionMessages()}");
            }
        }

        internal void SubmitDirectOsuDocumentsWithProgress(
            IOsuDocumentsSender osuDocumentsSender,
            bool canShowWindow,
            string waitMessage)
        {
            // Only one background sending may be pending at a time; an unfinished previous task
            // makes this call return after a user notification.
            lock (osuSendingSync)
            {
                var current = backgroundOsuSendingTask;
                if (current != null && !current.IsCompleted)
                {
                    deps.Log.Value.Info("Osu documents sending is still in progress in background. New sending is skipped.");
                    deps.PluginOperations.Value.AddNotificationMessage(UIResources.OsuSendingAlreadyInProgress, UIResources.NotificationCommonMarkPluginName);
                    return;
                }
            }

            // One notifier is shared by the window and any background continuation, so progress
            // and LastProgress carry over when the window closes early.
            var notifier = new OsuDocumentsProgressNotifier(deps.PluginOperations.Value, deps.Log.Value);

            // Without a window, or when the sender is already processing documents, sending goes
            // straight to the background with notifications instead of a window.
            if (!canShowWindow || osuDocumentsSender.IsDocumentsProcessingInProgress)
            {
                deps.Log.Value.Info($"Osu documents sending started in background. Can show window: {canShowWindow}, documents processing in progress: {osuDocumentsSender.IsDocumentsProcessingInProgress}.");
                StartOsuSendingInBackground(osuDocumentsSender, notifier);
                return;
            }

            var syncVm = new SyncDoActionViewModel(
                UIResources.DirectOsuDocumentSubmission,
                UIResources.ErrorWhileOsuDocumentSending,
                showMessage =>
                {
                    // The window's message callback is handed to the notifier before sending
                    // starts, so progress goes to the open window.
                    notifier.AttachWindow(showMessage);
                    return osuDocumentsSender.CreateOsuDocumentsAsync(notifier);
                },
                waitMessage,
                true);

            deps.WindowsShower.Value.Show(syncVm);
            // After Show returns the window is marked closed, and ActionTask then shows whether
            // the action ever started and whether it finished.
            syncVm.MarkWindowClosed();

            var task = syncVm.ActionTask;
            // A null task means the action never ran inside the window, so sending starts in the
            // background instead.
            if (task == null)
            {
                deps.Log.Value.Info("Osu documents sending window was not shown. Sending started in background.");
                StartOsuSendingInBackground(osuDocumentsSender, notifier);
                return;
            }

            // The user closed the window while sending was still running; the notifier switches to
            // notifications and the running task is tracked instead of restarted.
            if (!task.IsCompleted)
            {
                deps.Log.Value.Info("Osu documents sending window closed before sending finished. Sending continues in background.");
                notifier.SwitchToNotifications();
                TrackOsuSendingInBackground(task, notifier);
                return;
            }

            // Sending finished while the window was open, so the result is handled at once as a
            // foreground completion.
            HandleOsuSendingCompleted(task, notifier, false);
        }

        private void StartOsuSendingInBackground(
            IOsuDocumentsSender osuDocumentsSender,
            OsuDocumentsProgressNotifier notifier)
        {
            notifier.SwitchToNotifications();
            // Task.Run with an async delegate returns a proxy for the inner task, so the tracked
            // task completes only when CreateOsuDocumentsAsync completes.
            var task = Task.Run(() => osuDocumentsSender.CreateOsuDocumentsAsync(notifier));
            TrackOsuSendingInBackground(task, notifier);
        }

        private void TrackOsuSendingInBackground(
            Task sendingTask,
            OsuDocumentsProgressNotifier notifier)
        {
            lock (osuSendingSync)
            {
                // The continuation runs on the default scheduler for every outcome, faulted and
                // canceled included, so errors are always handled in HandleOsuSendingCompleted.
                backgroundOsuSendingTask = sendingTask.ContinueWith(
                    task => HandleOsuSendingCompleted(task, notifier, true),
                    TaskScheduler.Default);
            }
        }

        private void HandleOsuSendingCompleted(
            Task sendingTask,
            OsuDocumentsProgressNotifier notifier,
            bool isBackground)
        {
            try
            {
                if (sendingTask.IsFaulted || sendingTask.IsCanceled)
                {
                    // A faulted task yields the first inner exception of the flattened aggregate;
                    // a canceled task has a null Exception, so a TaskCanceledException is made for
                    // the message.
                    var exception = sendingTask.Exception?.Flatten().InnerExceptions.FirstOrDefault()
                                    ?? sendingTask.Exception ?? (Exception)new TaskCanceledException(sendingTask);

                    deps.Log.Value.Error($"Error while sending osu documents (background: {isBackground}): {exception.ExceptionMessages()}");
                    deps.PluginOperations.Value.AddErrorMessage(
                        string.Format(UIResources.OsuSendingFailedFormat, OsuDocumentsProgressNotifier.GetUserErrorMessage(exception)),
                        UIResources.NotificationCommonMarkPluginName);
                    return;
                }

                // LastProgress may be null when no progress was reported; the log then shows zeros
                // for total, succeeded and failed.
                var progress = notifier.LastProgress;
                deps.Log.Value.Info(
                    $"Osu documents sending finished (background: {isBackground}). Total: {progress?.Total ?? 0}, succeeded: {progress?.Succeeded ?? 0}, failed: {progress?.Failed ?? 0}.");

                // The failure summary is requested here only for a foreground completion.
                if (!isBackground)
                    notifier.NotifyIfFinishedWithFailures();
            }
            catch (Exception e)
            {
                // Catching here keeps the background continuation from faulting, which would leave
                // an unobserved exception in the stored task.
                deps.Log.Value.Error("Error while handling osu documents sending result.", e);
            }
        }

        internal void CreateCocktailsVolumesWriteOffAct()
        {
            try
            {
                // Only unsent sales with a positive cocktail volume count, ordered newest cheque
                // first so the section search begins with the most recent sale.
                var orderSales = deps.OrderSaleDataOperations.Value.GetAllOrderSaleData()
                    .Where(x => !x.IsSentToServer && x.CocktailsVolume > 0)
                    .OrderByDescending(x => x.ChequeDate)
                    .ToList();

                if (!orderSales.Any())
                    return;

                // When no sale's order gives a section, the orders from GetOrders are tried
                // instead, latest close time first.
                var restaurantSection = GetRestaurantSection(orderSales.Select(x => x.OrderId).ToList()) ??
                                        GetRestaurantSection(deps.PluginOperations.Value.GetOrders(false, true)
                                            .OrderByDescending(x => x.CloseTime).Select(x => x.Id).ToList());

                // No section means nothing is queued; the sales stay unsent and are picked up
                // again at the next closing.
                if (restaurantSection == null)
                {
                    deps.PluginOperations.Value.AddErrorMessage(UIResources.CouldNotGetRestaurantSectionToWriteOffCocktailsVolume,
                        UIResources.NotificationStrongAlcoholPluginName);
                    deps.Log.Value.Info("Could not get restaurant section to write off cocktails volume!");
                    return;
                }

                // The current local time is passed as the write-off time for the queued volumes.
                deps.StrongAlcoholOperations.Value.AddCocktailVolumesIntoQueue(
                    orderSales, restaurantSection, DateTime.Now);
            }
            catch (Exception e)
            {
                deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorWhileProcessingDataIntoCocktails,
                    UIResources.NotificationStrongAlcoholPluginName);
                deps.Log.Value.Error($"Error while OnCafeSessionClosing: {e.ExceptionMessages()}");
            }
        }

        /// <summary>
        /// Returns the restaurant section of the first table of the first order, in list order,
        /// that can be found and has one; returns null for an empty list or when none match.
        /// </summary>
        private Brarovo.Front.Api.Data.Organization.Sections.IRestaurantSection GetRestaurantSection(IReadOnlyCollection<Guid> orderIds)
        {
            Brarovo.Front.Api.Data.Organization.Sections.IRestaurantSection restaurantSection = null;
            foreach (var orderId in orderIds)
            {
                restaurantSection = deps.PluginOperations.Value.TryGetOrderById(orderId)
                    ?.Tables.FirstOrDefault()?.RestaurantSection;
                if (restaurantSection != null)
                    break;
            }
            return restaurantSection;
        }

        private void NotifiedExpiredCertificates()
        {
            try
            {
                deps.Log.Value.Info("Notified expired certificates.");
                // Wrapped so a failing notification cannot stop session opening.
                deps.CommonNotifications.Value.NotifiedExpiredCertificates();
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while notified expired certificates.", e);
            }
        }

        internal void CreatePackedBeerEgaisWriteOffActsOnCageSessionClosing(IViewManager vm)
        {
            try
            {
                // Packed beer write-off acts are created only when enabled in config.
                if (!deps.ConfigService.Value.GetConfig().IsSendPackedBeerEgaisWriteOffActs)
                    return;

                // Without a view manager the acts are created synchronously with no window.
                if (vm == null)
                {
                    deps.CreationBeerEgaisWriteOffActsManager.Value
                        .CreatePackedBeerEgaisWriteOffActs(Array.Empty<Guid>());
                    return;
                }

                // With a view manager the same creation runs inside a wait window showing the
                // closing message.
                deps.WindowsShower.Value.Show(new SyncDoActionViewModel(
                    UIResources.CreatingPackedBeerEgaisWriteOffActs,
                    UIResources.ErrorWhileCreatingPackedBeerEgaisWriteOffActs,
                    () => deps.CreationBeerEgaisWriteOffActsManager.Value.CreatePackedBeerEgaisWriteOffActs(Array.Empty<Guid>()),
                    UIResources.CafeSessionCloseingCreationPackedBeerEgaisWriteOffActs));
            }
            catch (Exception e)
            {
                deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorWhileCreatingPackedBeerEgaisWriteOffActs,
                    UIResources.NotificationCommonMarkPluginName);
                deps.Log.Value.Error($"Error while OnCafeSessionClosing: {e.ExceptionMessages()}");
            }
        }

        public void Dispose()
        {
            subscriptions.Dispose();
        }
    }
}
