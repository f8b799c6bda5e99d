/*
 * Runs a background loop that reads the plugin config on each pass, sleeps until the strong
 * alcohol sale window opens and, as the window's end nears, posts warnings listing open orders
 * that still hold in-use strong alcohol items. StartCheckStrongAlcoholSaleTimeTask launches the
 * loop on the thread pool with a fresh CancellationTokenSource,
 * CancelCheckStrongAlcoholSaleTimeTask cancels that token, and Dispose cancels, waits for and
 * disposes the task. The start and cancel methods lock taskSync around the task and token source
 * fields. Unexpected errors are logged once per distinct message and retried after
 * ErrorRetryDelay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.Front.Api;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Orders;
using TaskStatus = System.Threading.Tasks.TaskStatus;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Managers
{
    public sealed class StrongAlcoholSaleByTimeManager : IStrongAlcoholSaleByTimeManager, IDisposable
    {
        /// <summary>
        /// Minimum delay between sale time checks.
        /// Prevents a tight loop when the remaining window is under one second.
        /// </summary>
        private static readonly TimeSpan MinDelay = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Delay before retrying the sale time check after an unexpected exception.
        /// Must not be Timeout.InfiniteTimeSpan, which would stop the background loop.
        /// </summary>
        internal TimeSpan ErrorRetryDelay { get; set; } = TimeSpan.FromMinutes(5);

        private readonly IStrongAlcoholSaleByTimeManagerDependencies deps;

        private CancellationTokenSource cts;
        private Task checkStrongAlcoholSaleTimeTask;
        private readonly object taskSync = new object();

        public StrongAlcoholSaleByTimeManager(IStrongAlcoholSaleByTimeManagerDependencies deps)
        {
            this.deps = deps;
        }

        /// <summary>
        /// Each pass picks one delay: outside the window it waits for the window's start; inside it
        /// waits until notification time, then repeats the warning every notificationPeriodicity
        /// minutes until the end.
        /// </summary>
        internal async Task CheckStrongAlcoholSaleTime(CancellationToken token)
        {
            // The scope from BeginBackgroundCalls is held for the loop's whole lifetime and
            // disposed once the loop breaks.
            using (ExternalOperationsCallerHelper.BeginBackgroundCalls())
            {
                // Holds the message of the last logged error, so a repeating failure is logged
                // once instead of every retry.
                String lastLoggedError = null;
                while (true)
                {
                    try
                    {
                        Config config = deps.ConfigService.Value.GetConfig();
                        var allowedSaleTime = config.GetAllowedTimeSpanWeekSalesStrongAlcohol();
                        var now = DateTime.Now;

                        if (!config.IsStrongAlcoholSaleInterval(now))
                        {
                            MarkRecovered(ref lastLoggedError);
                            // Any delay under one second, including a negative one, is raised to
                            // MinDelay before sleeping.
                            await Task.Delay(NotLessThanMinDelay(GetDelayUntilSaleStart(allowedSaleTime, now)), token);
                            continue;
                        }

                        // Minutes left until today's window end; this reads the clock again rather
                        // than using now.
                        var remainder = (allowedSaleTime[now.DayOfWeek].End - DateTime.Now.TimeOfDay).TotalMinutes;
                        int notificationTime = config.GetSaleTimeNotificationInMinutes();
                        int notificationPeriodicity = config.GetSaleTimeNotificationPeriodicityInMinutes();

                        TimeSpan delay;
                        // Example: end 23:00, notificationTime 30, periodicity 10. At 21:30
                        // remainder is 90, so it sleeps 60 minutes without warning; at 22:30
                        // remainder is 30, so it warns and sleeps 10; at 22:52 remainder is 8, so
                        // it warns and sleeps 8.
                        if (remainder > notificationTime)
                        {
                            delay = TimeSpan.FromMinutes(remainder - notificationTime);
                        }
                        else if (remainder > notificationPeriodicity)
                        {
                            ShowNotificationByTime(config, now);
                            delay = TimeSpan.FromMinutes(notificationPeriodicity);
                        }
                        else
                        {
                            ShowNotificationByTime(config, now);
                            delay = TimeSpan.FromMinutes(remainder);
                        }

                        MarkRecovered(ref lastLoggedError);
                        await Task.Delay(NotLessThanMinDelay(delay), token);
                    }
                    catch (OperationCanceledException) when (token.IsCancellationRequested)
                    {
                        // The filter lets only cancellation of this loop's own token stop the
                        // loop; any other OperationCanceledException reaches the general handler
                        // and is retried.
                        deps.Log.Value.Info($"{nameof(CheckStrongAlcoholSaleTime)}: checkStrongAlcoholSaleTimeTask cancelled!");
                        break;
                    }
                    catch (Exception ex)
                    {
                        // A new or different message is logged with its exception; an identical
                        // repeat is skipped until MarkRecovered clears lastLoggedError.
                        if (ex.Message != lastLoggedError)
                        {
                            lastLoggedError = ex.Message;
                            deps.Log.Value.Error($"Exception occurred in {nameof(CheckStrongAlcoholSaleTime)}. Sale time control will retry in {ErrorRetryDelay.TotalMinutes} minutes.", ex);
                        }

                        try
                        {
                            // Cancellation during the retry wait also ends the loop.
                            await Task.Delay(ErrorRetryDelay, token);
                        }
                        catch (OperationCanceledException)
                        {
                            deps.Log.Value.Info($"{nameof(CheckStrongAlcoholSaleTime)}: checkStrongAlcoholSaleTimeTask cancelled!");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After a logged error, the first successful pass logs recovery once and resets the
        /// marker.
        /// </summary>
        private void MarkRecovered(ref String lastLoggedError)
        {
            if (lastLoggedError != null)
            {
                lastLoggedError = null;
                deps.Log.Value.Info($"{nameof(CheckStrongAlcoholSaleTime)} restored after error.");
            }
        }

        private static TimeSpan NotLessThanMinDelay(TimeSpan delay)
        {
            return delay < MinDelay ? MinDelay : delay;
        }

        /// <summary>
        /// Delay until the start of the allowed sale window.
        /// If the current time has already passed today's window end, waits until the start of the next window.
        /// </summary>
        internal static TimeSpan GetDelayUntilSaleStart(IReadOnlyDictionary<DayOfWeek, StartEndTimeSpanConfigModel> allowedSaleTime, DateTime now)
        {
            // Example: window 10:00 to 23:00. At 23:30 it targets tomorrow's start, 00:00 plus
            // 10:00, a 10.5-hour delay; at 08:00 it returns 2 hours.
            if (now.TimeOfDay > allowedSaleTime[now.DayOfWeek].End)
            {
                var tomorrow = now.Date.AddDays(1);
                // Tomorrow's start is looked up by tomorrow's weekday, so windows may differ per
                // day.
                var tomorrowStart = tomorrow.Add(allowedSaleTime[tomorrow.DayOfWeek].Start);
                return tomorrowStart - now;
            }

            return allowedSaleTime[now.DayOfWeek].Start - now.TimeOfDay;
        }

        /// <summary>
        /// Posts one warning naming all matching orders, or nothing when the feature is off or no
        /// order matches.
        /// </summary>
        internal void ShowNotificationByTime(Core.LocalConfigs.Config config, DateTime now)
        {
            if (!config.IsUseStrongAlcohol)
            {
                return;
            }

            var allowedSaleTime = config.GetAllowedTimeSpanWeekSalesStrongAlcohol();

            // Only in-use products count; cocktail liquor items are added only when cocktails are
            // taken by tech card.
            var strongAlcoholItems = deps.OpenForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos().Where(x => x.IsUse).ToList();
            if (config.IsCocktailsByTechCard)
            {
                var strongAlcoholItemsFromTechCard = deps.OpenForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos().Where(x => x.IsUse);
                strongAlcoholItems.AddRange(strongAlcoholItemsFromTechCard);
            }

            // An order matches if its status is New or Bill, it has a non-deleted product item
            // whose product is in that list, and it has no reserve or its reserve's status is not
            // New.
            var orders = deps.PluginOperations.Value.GetOrders(false, true).Where(x =>
                    (x.Status == OrderStatus.New || x.Status == OrderStatus.Bill)
                    && x.Items.OfType<IOrderProductItem>().Any(y =>
                        !y.Deleted &&
                        strongAlcoholItems.Any(z => z.MenuItemId == y.Product.Id))
                    && (!x.ReserveId.HasValue || deps.PluginOperations.Value.GetReserveById(x.ReserveId.Value).Status !=
                        ReserveStatus.New))
                .ToList();

            if (!orders.Any())
            {
                return;
            }

            var remainder = (allowedSaleTime[now.DayOfWeek].End - now.TimeOfDay);

            // Fills the message with today's end time as hh:mm, the time left as hh:mm:ss, and the
            // order numbers joined by commas.
            string productInOrdersNotification = string.Format(UIResources.StrongAlcoholItemsFoundInOrder,
                string.Format("{0:hh\\:mm}", allowedSaleTime[now.DayOfWeek].End),
                string.Format("{0:hh\\:mm\\:ss}", remainder),
                string.Join(", ", orders.Select(x => x.Number)));

            deps.PluginOperations.Value.AddWarningMessage(productInOrdersNotification, UIResources.NotificationStrongAlcoholPluginName);
        }

        public void StartCheckStrongAlcoholSaleTimeTask()
        {
            lock (taskSync)
            {
                // The running loop is cancelled before its token source is disposed, so it still
                // sees the cancellation; the Monitor lock is reentrant, so the nested lock in the
                // cancel call does not deadlock.
                if (checkStrongAlcoholSaleTimeTask != null && checkStrongAlcoholSaleTimeTask.Status != TaskStatus.Canceled)
                {
                    CancelCheckStrongAlcoholSaleTimeTask();
                }

                cts?.Dispose();
                cts = new CancellationTokenSource();
                var token = cts.Token;

                // Start does not wait for the old loop to finish; it exits on its own cancelled
                // token.
                checkStrongAlcoholSaleTimeTask = Task.Run((async () => await CheckStrongAlcoholSaleTime(token)));
            }
        }

        public void CancelCheckStrongAlcoholSaleTimeTask()
        {
            lock (taskSync)
            {
                // Only cancels the token; the loop exits at its next await on that token.
                if (checkStrongAlcoholSaleTimeTask != null && checkStrongAlcoholSaleTimeTask.Status != TaskStatus.Canceled)
                {
                    cts?.Cancel();
                }
            }
        }

        public void Dispose()
        {
            CancelCheckStrongAlcoholSaleTimeTask();
            try
            {
                // The cancelled loop normally exits by break, so Wait returns; an
                // AggregateException made only of cancellations is swallowed.
                checkStrongAlcoholSaleTimeTask?.Wait();
            }
            catch (AggregateException ex) when (ex.InnerExceptions.All(e => e is OperationCanceledException))
            {
            }

            // Disposing is done only after Wait, when the task has completed.
            checkStrongAlcoholSaleTimeTask?.Dispose();
        }
    }
}
