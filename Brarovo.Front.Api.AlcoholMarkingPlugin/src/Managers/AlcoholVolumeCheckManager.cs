/*
 * Runs a timed check of whether the stocked alcohol volume is sufficient for the host terminal,
 * and shows an error message to the operator when it is not. The constructor reads the terminal id
 * and the configured periodicity, then starts a timer. On each tick the callback rereads the
 * config, restarts the timer if the periodicity has changed, skips terminals that are turned off,
 * and then asks the volume checker for a result. One lock guards the timer and the disposed flag.
 * The other guards the last logged message, so a repeated identical state is written only once.
 */
using System;
using System.Linq;
using System.Threading;

using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Common;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Managers
{
    public class AlcoholVolumeCheckManager : IDisposable
    {
        private readonly IAlcoholVolumeCheckManagerDependencies deps;
        private readonly AlcoholVolumeChecker volumeChecker;
        private readonly Guid currentTerminalId;
        private readonly object checkStateSyncObj = new object();
        private readonly object timerSyncObj = new object();

        private Timer checkAlcoholVolumeTimer;
        /// <summary>
        /// Periodicity the running timer was built with. Each tick compares the config value
        /// against it to detect a change.
        /// </summary>
        private int lastPeriodicityInMinutes;
        /// <summary>
        /// Last message written by LogCheckStateIfChanged. Null means the next message is written
        /// whatever it is.
        /// </summary>
        private string lastLoggedCheckState;
        private bool isDisposed;

        public AlcoholVolumeCheckManager(IAlcoholVolumeCheckManagerDependencies deps, AlcoholVolumeChecker volumeChecker)
        {
            this.deps = deps;
            this.volumeChecker = volumeChecker;
            this.currentTerminalId = this.deps.PluginOperations.Value.GetHostTerminalSettings().Id;
            var config = this.deps.ConfigService.Value.GetConfig();
            this.lastPeriodicityInMinutes = config.GetVolumeNotificationPeriodicityInMinutes();
            this.deps.Log.Value.Info($"AlcoholVolumeCheckManager initialized for terminal {this.currentTerminalId}. Periodicity: {this.lastPeriodicityInMinutes} minutes.");
            this.StartAlcoholVolumeCheckTimer();
        }

        private void StartAlcoholVolumeCheckTimer()
        {
            lock (this.timerSyncObj)
            {
                // The flag is read under the same lock that Dispose sets it under, so no timer can
                // be created after Dispose has stopped the old one.
                if (this.isDisposed)
                {
                    return;
                }

                this.StartAlcoholVolumeCheckTimerCore();
            }
        }

        private void StartAlcoholVolumeCheckTimerCore()
        {
            // Callers must hold timerSyncObj. Any previous timer is disposed first, so at most one
            // exists. The first tick comes one minute after starting, then one every
            // lastPeriodicityInMinutes minutes: with 15, checks run at 1, 16, 31 minutes. A period
            // of 0 makes the timer fire only once. A value that Timer rejects throws; the error is
            // logged here and no timer is left running.
            try
            {
                this.StopAlcoholVolumeCheckTimer();
                this.checkAlcoholVolumeTimer = new Timer(
                    this.CheckAlcoholVolume,
                    null,
                    TimeSpan.FromMinutes(1),
                    TimeSpan.FromMinutes(this.lastPeriodicityInMinutes));
                this.deps.Log.Value.Info($"Alcohol volume check timer started with periodicity {this.lastPeriodicityInMinutes} minutes.");
            }
            catch (Exception ex)
            {
                this.deps.Log.Value.Error($"Error while starting alcohol volume check timer: {ex.Message}", ex);
            }
        }

        internal void CheckAlcoholVolume(object state)
        {
            // Only the disposed check is locked. A tick that passed it before Dispose ran still
            // runs to the end.
            lock (this.timerSyncObj)
            {
                if (this.isDisposed)
                {
                    return;
                }
            }

            using (ExternalOperationsCallerHelper.BeginBackgroundCalls())
            {
                try
                {
                    var config = this.deps.ConfigService.Value.GetConfig();
                    var currentPeriodicity = config.GetVolumeNotificationPeriodicityInMinutes();

                    // Проверка необходимости перезапуска таймера
                    if (currentPeriodicity != this.lastPeriodicityInMinutes)
                    {
                        // The new value is stored before restarting so that the new timer uses it.
                        // This tick performs no check. For example, a change from 15 to 30 gives a
                        // check one minute later and then one every 30 minutes.
                        this.lastPeriodicityInMinutes = currentPeriodicity;
                        this.StartAlcoholVolumeCheckTimer();
                        return;
                    }

                    // Проверка необходимости выполнения логики
                    if (!config.IsUseVolumeNotifications)
                    {
                        this.LogCheckStateIfChanged("Alcohol volume check skipped: volume notifications are off.");
                        return;
                    }

                    // Проверка для текущего терминала
                    if (!ShouldCheckForCurrentTerminal(config, this.currentTerminalId, out var skipReason))
                    {
                        this.LogCheckStateIfChanged($"Alcohol volume check skipped: {skipReason}");
                        return;
                    }

                    // Reached only when notifications are on and the terminal passes
                    // ShouldCheckForCurrentTerminal. Failures arrive as exceptions, handled below.
                    var checkResult = this.volumeChecker.CheckAlcoholVolumeOrThrow();

                    if (checkResult.IsInsufficient)
                    {
                        // This message and the warning repeat on every tick while volume stays
                        // insufficient. Resetting the logged state makes the next sufficient or
                        // skipped result be logged again.
                        this.deps.PluginOperations.Value.AddErrorMessage(
                            UIResources.NotificationVolumeInOrdersTerminal,
                            UIResources.NotificationStrongAlcoholPluginName);
                        this.deps.Log.Value.Warn($"Insufficient alcohol volume ({string.Join(", ", checkResult.InsufficientProductNames)}) - error message displayed.");
                        this.ResetLoggedCheckState();
                        return;
                    }

                    this.LogCheckStateIfChanged("Alcohol volume check performed: alcohol volume is sufficient.");
                }
                catch (Exception ex)
                {
                    // Loss of the main terminal is logged as a warning once until the state
                    // changes, and the next tick tries again. Other errors are logged with the
                    // exception. Because the message text is part of the state, the same message
                    // is not logged twice in a row.
                    if (MainTerminalConnectionHelper.IsMainTerminalUnavailable(ex))
                    {
                        this.LogCheckStateIfChanged(
                            "Alcohol volume check paused: no connection to the main terminal. It will be retried on the next check.",
                            message => this.deps.Log.Value.Warn(message));
                        return;
                    }

                    this.LogCheckStateIfChanged(
                        $"Error in alcohol volume check: {ex.Message}",
                        message => this.deps.Log.Value.Error(message, ex));
                }
            }
        }

        /// <summary>
        /// Same decision without the reason, for callers that only need the boolean.
        /// </summary>
        internal bool ShouldCheckForCurrentTerminal(Config config, Guid terminalId)
        {
            return ShouldCheckForCurrentTerminal(config, terminalId, out _);
        }

        internal static bool ShouldCheckForCurrentTerminal(Config config, Guid terminalId, out string skipReason)
        {
            // Conditions are tested in order and the first failing one sets the reason. For
            // example, with strong alcohol off and an empty terminal list, the reason is "Strong
            // alcohol is off." A null or empty Terminals list is rejected before searching. With
            // duplicate ids, the first matching entry decides.
            skipReason = null;

            if (!config.IsUseStrongAlcohol)
            {
                skipReason = "Strong alcohol is off.";
                return false;
            }

            if (config.Terminals == null || !config.Terminals.Any())
            {
                skipReason = "Terminals configuration is empty.";
                return false;
            }

            var currentTerminalConfig = config.Terminals.FirstOrDefault(t => t.Id == terminalId);
            if (currentTerminalConfig is null)
            {
                skipReason = $"Terminal {terminalId} not found in configuration.";
                return false;
            }

            if (!currentTerminalConfig.IsEnabled)
            {
                skipReason = $"Check is disabled for terminal {terminalId}.";
                return false;
            }

            return true;
        }

        private void ResetLoggedCheckState()
        {
            lock (this.checkStateSyncObj)
            {
                this.lastLoggedCheckState = null;
            }
        }

        private void LogCheckStateIfChanged(string state, Action<string> write = null)
        {
            // The compare and the store happen under the lock, so when two threads report the same
            // new state only one writes it. The write itself happens outside the lock and goes to
            // the Info log when no writer is given.
            lock (this.checkStateSyncObj)
            {
                if (state == this.lastLoggedCheckState)
                {
                    return;
                }

                this.lastLoggedCheckState = state;
            }

            if (write is null)
            {
                this.deps.Log.Value.Info(state);
                return;
            }

            write(state);
        }

        public void Dispose()
        {
            // Later calls return at the flag. Setting it under timerSyncObj keeps
            // StartAlcoholVolumeCheckTimer from creating a timer afterwards.
            lock (this.timerSyncObj)
            {
                if (this.isDisposed)
                {
                    return;
                }

                this.isDisposed = true;

                try
                {
                    this.StopAlcoholVolumeCheckTimer();
                    this.deps.Log.Value.Info("AlcoholVolumeCheckManager disposed.");
                }
                catch (Exception ex)
                {
                    this.deps.Log.Value.Error($"Error while disposing AlcoholVolumeCheckManager: {ex.Message}", ex);
                }
            }
        }

        private void StopAlcoholVolumeCheckTimer()
        {
            try
            {
                // Disposing the timer stops further ticks but does not wait for a callback that is
                // already running.
                this.checkAlcoholVolumeTimer?.Dispose();
                this.checkAlcoholVolumeTimer = null;
            }
            catch (Exception ex)
            {
                this.deps.Log.Value.Error($"Error while stopping alcohol volume check timer: {ex.Message}", ex);
            }
        }
    }
}
