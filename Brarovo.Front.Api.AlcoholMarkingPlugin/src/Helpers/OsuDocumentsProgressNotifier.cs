/*
 * Turns osu document sending progress into user messages. Report stores each progress under the
 * lock and shows it in the attached window. After SwitchToNotifications has run, Report also
 * queues milestone or finished messages. Queued messages go out through pluginOperations only
 * after the lock is released. finishedNotified keeps the finished summary to a single message,
 * whether it comes from Report, SwitchToNotifications or NotifyIfFinishedWithFailures.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers
{
    // Reports the progress of sending osu documents.
    // While a window is attached, the progress is shown in that window.
    // After switching to notifications the window is detached and the progress goes to
    // notification messages - at most one per 25% of the total, the summary at the end.
    internal sealed class OsuDocumentsProgressNotifier : IProgress<OsuDocumentsSendingProgress>
    {
        private const int MilestoneStep = 25;
        private readonly IPluginOperations pluginOperations;
        private readonly ILogAlcoholMarkingPlugin log;
        private Action<string> windowMessage;
        private bool notificationsEnabled;
        /// <summary>
        /// Highest milestone already announced; a message is queued only for a higher one.
        /// </summary>
        private int lastNotifiedMilestone;
        private bool finishedNotified;
        private OsuDocumentsSendingProgress lastProgress;
        /// <summary>
        /// Guards every mutable field. Window callbacks run while it is held, notifications after
        /// it is released.
        /// </summary>
        private readonly object sync = new object();

        public OsuDocumentsProgressNotifier(IPluginOperations pluginOperations, ILogAlcoholMarkingPlugin log)
        {
            this.pluginOperations = pluginOperations;
            this.log = log;
        }

        public OsuDocumentsSendingProgress LastProgress
        {
            get
            {
                lock (sync) return lastProgress;
            }
        }

        public void AttachWindow(Action<string> showMessage)
        {
            lock (sync)
            {
                windowMessage = showMessage;
                // A newly attached window shows the latest known progress at once, instead of
                // waiting for the next Report.
                if (lastProgress != null && lastProgress.Total > 0)
                    SafeShowInWindow(lastProgress);
            }
        }

        public void Report(OsuDocumentsSendingProgress value)
        {
            // A report with Total 0 or less is still stored as lastProgress, but it is neither
            // shown nor notified.
            if (value == null)
                return;

            var messages = new List<(string Message, bool IsError)>();
            lock (sync)
            {
                lastProgress = value;
                if (value.Total > 0)
                {
                    SafeShowInWindow(value);
                    if (notificationsEnabled)
                        CollectMilestoneMessage(value, messages);
                }
            }

            // Send runs outside the lock, so pluginOperations calls are made without holding sync.
            Send(messages);
        }

        public void SwitchToNotifications()
        {
            var messages = new List<(string Message, bool IsError)>();
            lock (sync)
            {
                // The window is cleared even on a repeated call. Only the first call turns
                // notifications on and may queue a message.
                windowMessage = null;
                if (notificationsEnabled)
                    return;
                notificationsEnabled = true;
                if (lastProgress == null || lastProgress.Total <= 0)
                    return;

                if (lastProgress.IsCompleted)
                    CollectFinishedMessage(lastProgress, messages);
                else
                {
                    // Starting from the current milestone makes the next message come at the
                    // following step. Switching at 40% queues the continues-in-background message
                    // and sets 25, so the next notification is for 50%.
                    lastNotifiedMilestone = GetReachedMilestone(lastProgress.Percent);
                    messages.Add((string.Format(UIResources.OsuSendingContinuesInBackgroundFormat,
                        lastProgress.Percent, lastProgress.Processed, lastProgress.Total), false));
                }
            }

            Send(messages);
        }

        public void NotifyIfFinishedWithFailures()
        {
            var messages = new List<(string Message, bool IsError)>();
            lock (sync)
            {
                // Queues the summary only for a completed run with failures. If the summary was
                // already queued, CollectFinishedMessage adds nothing.
                if (lastProgress != null && lastProgress.Total > 0 && lastProgress.Failed > 0 && lastProgress.IsCompleted)
                    CollectFinishedMessage(lastProgress, messages);
            }

            Send(messages);
        }

        // The highest crossed 25% milestone.
        internal static int GetReachedMilestone(int percent) =>
            Math.Min(100, Math.Max(0, percent)) / MilestoneStep * MilestoneStep;

        /// <summary>
        /// Maps the listed exception types to fixed resource texts. Null gives an empty string, and
        /// any other exception gives its own Message.
        /// </summary>
        internal static string GetUserErrorMessage(Exception e)
        {
            switch (e)
            {
                case SignerException _: return UIResources.SignerError;
                case ConfigException _: return UIResources.ConfigError;
                case CallerException _: return UIResources.CallerError;
                case UnauthorizedException _: return UIResources.UnauthorizedAccess;
                case null: return string.Empty;
                default: return e.Message;
            }
        }

        private void CollectMilestoneMessage(OsuDocumentsSendingProgress progress, List<(string, bool)> messages)
        {
            // A completed run gets the finished summary instead of a milestone message.
            if (progress.IsCompleted)
            {
                CollectFinishedMessage(progress, messages);
                return;
            }

            // Example: percent 67 rounds down to 50, so with lastNotifiedMilestone 25 the 50%
            // message is queued, while a later 74% gives 50 again and is skipped. A jump from 20%
            // to 80% queues only the 75% message.
            var milestone = GetReachedMilestone(progress.Percent);
            if (milestone < MilestoneStep || milestone <= lastNotifiedMilestone)
                return;

            lastNotifiedMilestone = milestone;
            messages.Add((string.Format(UIResources.OsuSendingProgressNotificationFormat,
                milestone, progress.Processed, progress.Total), false));
        }

        private void CollectFinishedMessage(OsuDocumentsSendingProgress progress, List<(string, bool)> messages)
        {
            if (finishedNotified)
                return;
            finishedNotified = true;
            // Setting 100 stops any later milestone message.
            lastNotifiedMilestone = 100;
            // The summary goes out as an error message when any document failed.
            messages.Add((string.Format(UIResources.OsuSendingFinishedFormat,
                progress.Succeeded, progress.Failed), progress.Failed > 0));
        }

        private void SafeShowInWindow(OsuDocumentsSendingProgress progress)
        {
            if (windowMessage == null)
                return;
            // A failing window callback is logged as a warning and not rethrown, so Report and
            // AttachWindow still complete.
            try
            {
                windowMessage(string.Format(UIResources.OsuSendingProgressWindowFormat,
                    progress.Percent, progress.Processed, progress.Total));
            }
            catch (Exception e)
            {
                log.Warn("Error while showing osu documents sending progress in window: " + e.Message);
            }
        }

        private void Send(List<(string Message, bool IsError)> messages)
        {
            foreach (var (message, isError) in messages)
            {
                // Each message is tried on its own, so one failure does not stop the rest.
                try
                {
                    log.Info("Osu documents sending notification: " + message);
                    if (isError)
                        pluginOperations.AddErrorMessage(message, UIResources.NotificationCommonMarkPluginName);
                    else
                        pluginOperations.AddNotificationMessage(message, UIResources.NotificationCommonMarkPluginName);
                }
                catch (Exception e)
                {
                    log.Warn("Error while adding osu documents sending notification: " + e.Message);
                }
            }
        }
    }
}
