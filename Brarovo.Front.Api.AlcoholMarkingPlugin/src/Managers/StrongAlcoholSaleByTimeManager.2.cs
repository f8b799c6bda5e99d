/*
 * Runs a background loop that warns staff before the daily strong alcohol sale window closes.
 * Start creates a new cancellation source and task after signalling any earlier loop. Cancel only
 * signals the loop, while Dispose signals it and then blocks until the loop returns. Each pass
 * sleeps until the window opens if needed, then sleeps until the notice period before the end, and
 * inside that period shows a warning once per periodicity interval. A warning is raised only when
 * strong alcohol is enabled and some New or Bill order still holds a matching product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.View;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Managers
{
    public sealed class StrongAlcoholSaleByTimeManager : IStrongAlcoholSaleByTimeManager, IDisposable
    {
        private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        private readonly Lazy<IConfigService> configService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
        private readonly Lazy<IOpenForBottlingDbOperations> openForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());

        /// <summary>
        /// Replaced on each start; cancelling it ends whichever loop was started with its token.
        /// </summary>
        private CancellationTokenSource cts;
        private Task checkStrongAlcoholSaleTimeTask;

        /// <summary>
        /// Each pass reads the config again, so edits to the week schedule or notification settings
        /// apply from the next pass on. The loop ends only on cancellation; any other exception is
        /// logged and the loop tries again after a short pause.
        /// </summary>
        private async Task CheckStrongAlcoholSaleTime(CancellationToken token)
        {
            while (true)
            {
                try
                {
                    Config config = configService.Value.GetConfig();
                    IReadOnlyDictionary<DayOfWeek, StartEndTimeSpanConfigModel> allowedTimeSpanWeekSalesStrongAlcohol = config.GetAllowedTimeSpanWeekSalesStrongAlcohol();

                    DateTime now = DateTime.Now;

                    // Outside the window the loop sleeps until the next start. Past today's end it
                    // waits for tomorrow's date plus tomorrow's start time.
                    if (!config.IsStrongAlcoholSaleInterval(now))
                    {
                        TimeSpan timeOfDay = now.TimeOfDay;
                        // The dictionary indexer throws for a day with no entry; that
                        // exception is logged and the pass is tried again.
                        if (timeOfDay > allowedTimeSpanWeekSalesStrongAlcohol[now.DayOfWeek].End)
                        {
                            // ожидаем наступление времени начала
                            await Task.Delay(now.Date.AddDays(1).Add(allowedTimeSpanWeekSalesStrongAlcohol[now.AddDays(1).DayOfWeek].Start) - now, token);
                        }
                        else
                        {
                            // ожидаем наступление времени начала
                            TimeSpan delayStart = allowedTimeSpanWeekSalesStrongAlcohol[now.DayOfWeek].Start - now.TimeOfDay;
                            // If the window is closed but today's start has already passed,
                            // delayStart is negative and Task.Delay throws
                            // ArgumentOutOfRangeException; the general handler logs it and retries
                            // a minute later.
                            await Task.Delay(delayStart, token);
                        }
                    }

                    now = DateTime.Now;

                    // Minutes left until today's end, measured after any wait above. The day used
                    // for the lookup is read again after the wait. Example: end 23:00,
                    // now 22:20, 15 minutes notice gives 40 > 15, so the loop sleeps 25 minutes
                    // and then warns.
                    double timeUntilEndOfPeriapSale = (allowedTimeSpanWeekSalesStrongAlcohol[now.DayOfWeek].End - DateTime.Now.TimeOfDay).TotalMinutes;
                    TimeSpan delayBeforeEnd;
                    // Example for the later branches, with 15 minutes notice and a periodicity of
                    // 5: with 12 minutes left it warns and sleeps 5, and with 3 minutes left it
                    // warns and sleeps exactly until the end.
                    if (timeUntilEndOfPeriapSale > config.SaleTimeNotificationInMinutes)
                    {
                        // Подождать следующего
                        delayBeforeEnd = TimeSpan.FromMinutes(timeUntilEndOfPeriapSale - config.SaleTimeNotificationInMinutes);
                    }
                    else if (timeUntilEndOfPeriapSale > config.SaleTimeNotificationPeriodicityInMinutes)
                    {
                        ShowNotificationByTime(config, now);
                        delayBeforeEnd = TimeSpan.FromMinutes(config.SaleTimeNotificationPeriodicityInMinutes);
                    }
                    else if (timeUntilEndOfPeriapSale > 0)
                    {
                        ShowNotificationByTime(config, now);
                        // Sleeping only the remaining minutes wakes the loop at today's end, so
                        // this last warning is not followed by another one inside the window.
                        delayBeforeEnd = TimeSpan.FromMinutes(timeUntilEndOfPeriapSale);
                    }
                    else
                    {
                        // At or past the end, the pass restarts at once without a delay, and the
                        // window check at the top decides the next wait.
                        continue;
                    }

                    // ожидаем наступление времени окончания
                    await Task.Delay(delayBeforeEnd, token);
                }
                catch (TaskCanceledException e)
                {
                    // Cancellation of any awaited delay in the pass lands here and ends the loop,
                    // so the task finishes normally rather than in the Canceled state.
                    log.Value.Info($"{nameof(CheckStrongAlcoholSaleTime)} [{e.Task.Id}]: {nameof(checkStrongAlcoholSaleTimeTask)} cancelled! ");
                    break;
                }
                catch (Exception ex)
                {
                    log.Value.Error("Exception occurred in CheckStrongAlcoholSaleTime", ex);
                    // The one-minute pause keeps a repeating error from spinning, and a cancel
                    // during the pause still ends the loop.
                    try
                    {
                        await Task.Delay(TimeSpan.FromMinutes(1), token);
                    }
                    catch (TaskCanceledException)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a single warning listing the numbers of orders that still hold strong alcohol. It
        /// returns quietly when the feature is off or no order matches.
        /// </summary>
        private void ShowNotificationByTime(Config config, DateTime now)
        {
            if (!config.IsUseStrongAlcohol)
            {
                return;
            }

            IReadOnlyDictionary<DayOfWeek, StartEndTimeSpanConfigModel> allowedTimeSpanWeekSalesStrongAlcohol = config.GetAllowedTimeSpanWeekSalesStrongAlcohol();
            // Only products marked in use count. Cocktail liquor products are added when cocktails
            // are tracked by tech card.
            var strongAlcoholItems = openForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos().Where(x => x.IsUse).ToList();
            if (config.IsCocktailsByTechCard)
            {
                var cocktailWithStrongAlcoholItems = openForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos().Where(x => x.IsUse);
                strongAlcoholItems.AddRange(cocktailWithStrongAlcoholItems);
            }

            // Searches current and history orders but not deleted ones. It keeps New and Bill
            // orders with at least one non-deleted matching product and drops orders whose reserve
            // is still New; each reserved order costs one reserve lookup.
            List<IOrder> strongAlcoholOrder = PluginContext.Operations.GetOrders(needToFindOrdersInDeletedTable: false, needToFindOrdersInHistoryTable: true)
                                                           .Where(x => x.Status == OrderStatus.New || x.Status == OrderStatus.Bill)
                                                           .Where(x => x.Items.OfType<IOrderProductItem>().Any(y => !y.Deleted && strongAlcoholItems.Any(z => z.MenuItemId == y.Product.Id)))
                                                           .Where(x => !x.ReserveId.HasValue || PluginContext.Operations.GetReserveById(x.ReserveId.Value).Status != Api.Data.Brd.ReserveStatus.New)
                                                           .ToList();
            if (!strongAlcoholOrder.Any())
            {
                return;
            }

            // The remaining time comes from the time taken after the last wait.
            TimeSpan timeUntilEndOfPeriapSale = allowedTimeSpanWeekSalesStrongAlcohol[now.DayOfWeek].End - now.TimeOfDay;
            // The end is shown as hh:mm and the remaining time as hh:mm:ss, e.g. an end of 23:00
            // at 22:50:30 gives 00:09:30.
            string additionalInformation = string.Format(
                UIResources.StrongAlcoholItemsFoundInOrder,
                $"{allowedTimeSpanWeekSalesStrongAlcohol[now.DayOfWeek].End:hh\\:mm}",
                $"{timeUntilEndOfPeriapSale:hh\\:mm\\:ss}",
                string.Join(", ", strongAlcoholOrder.Select(x => x.Number)));

            PluginContext.Operations.AddWarningMessage(
                additionalInformation,
                UIResources.NotificationStrongAlcoholPluginName);
        }

        public void StartCheckStrongAlcoholSaleTimeTask()
        {
            // The old loop is cancelled unless its task is already Canceled. Because the loop
            // itself returns on cancellation, that state occurs only if the token fired before
            // Task.Run started it.
            if (checkStrongAlcoholSaleTimeTask != null && checkStrongAlcoholSaleTimeTask.Status != TaskStatus.Canceled)
            {
                CancelCheckStrongAlcoholSaleTimeTask();
            }

            cts = new CancellationTokenSource();
            // The same token goes to Task.Run and to the loop, so a cancel before start skips the
            // loop entirely.
            checkStrongAlcoholSaleTimeTask = Task.Run(() => CheckStrongAlcoholSaleTime(cts.Token), cts.Token);
        }

        public void CancelCheckStrongAlcoholSaleTimeTask()
        {
            if (checkStrongAlcoholSaleTimeTask == null)
            {
                return;
            }

            // Cancel returns at once and does not wait for the loop to leave its current delay.
            if (checkStrongAlcoholSaleTimeTask.Status != TaskStatus.Canceled)
            {
                cts?.Cancel();
            }
        }

        public void Dispose()
        {
            CancelCheckStrongAlcoholSaleTimeTask();
            // Blocks the caller until the loop has caught the cancellation and returned.
            checkStrongAlcoholSaleTimeTask?.Wait();
            checkStrongAlcoholSaleTimeTask?.Dispose();
        }
    }
}
