/*
 * Periodically checks, on a timer, whether the stock of alcohol for this terminal is sufficient,
 * and adds an error message through the plugin host operations when it is not. The constructor
 * reads the terminal id and the notification period, then starts the timer. Each tick rereads
 * config and restarts the timer if the period changed. Otherwise it runs the volume check only
 * when notifications, strong alcohol and this terminal's config entry are all enabled. Dispose
 * stops the timer.
 */
using System;
using System.Linq;
using System.Threading;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Managers
{
    /// <summary>
    /// Менеджер для проверки объема алкоголя на текущем терминале.
    /// Использует ContainerService для получения сервисов напрямую.
    /// </summary>
    public class AlcoholVolumeCheckManager : IDisposable
    {
        /// <summary>
        /// Resolved from the shared container on first use; with the default Lazy thread-safety
        /// mode, callbacks on different timer threads get the same instance.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() =>
            ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

        private readonly Lazy<IConfigService> configService = new Lazy<IConfigService>(() =>
            ContainerService.Instance.Resolve<IConfigService>());

        private readonly Guid currentTerminalId;
        private readonly AlcoholVolumeChecker volumeChecker = new AlcoholVolumeChecker();
        /// <summary>
        /// Replaced on every restart and set to null by StopAlcoholVolumeCheckTimer.
        /// </summary>
        private Timer checkAlcoholVolumeTimer;
        
        /// <summary>
        /// Period the running timer was built with; each tick compares it with the config to detect
        /// a change.
        /// </summary>
        private int lastPeriodicityInMinutes;

        public AlcoholVolumeCheckManager()
        {
            currentTerminalId = PluginContext.Operations.GetHostTerminalSettings().Id;
            
            var config = configService.Value.GetConfig();
            // Must be set before the timer starts, because StartAlcoholVolumeCheckTimer builds the
            // period from this field.
            lastPeriodicityInMinutes = config.VolumeNotificationPeriodicityInMinutes;
            log.Value.Info($"AlcoholVolumeCheckManager initialized for terminal {currentTerminalId}. Periodicity: {lastPeriodicityInMinutes} minutes.");
            
            StartAlcoholVolumeCheckTimer();
        }

        private void StartAlcoholVolumeCheckTimer()
        {
            try
            {
                // Disposing any previous timer first keeps a restart from leaving two timers
                // firing.
                StopAlcoholVolumeCheckTimer();

                // The first tick comes one minute after start, then every lastPeriodicityInMinutes
                // minutes. A period of 0 makes the timer fire once. A negative period throws
                // ArgumentOutOfRangeException, which the catch below logs, and no timer is left
                // running.
                checkAlcoholVolumeTimer = new Timer(CheckAlcoholVolume, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(lastPeriodicityInMinutes));

                log.Value.Info($"Alcohol volume check timer started with periodicity {lastPeriodicityInMinutes} minutes.");
            }
            catch (Exception ex)
            {
                log.Value.Error($"Error while starting alcohol volume check timer: {ex.Message}", ex);
            }
        }

        private void CheckAlcoholVolume(object state)
        {
            try
            {
                // Config is reread on every tick so that changes to the period and the flags take
                // effect without recreating the manager.
                var config = configService.Value.GetConfig();

                // Проверяем, изменилась ли периодичность
                if (config.VolumeNotificationPeriodicityInMinutes != lastPeriodicityInMinutes)
                {
                    lastPeriodicityInMinutes = config.VolumeNotificationPeriodicityInMinutes;
                    // Restarts from inside its own callback: the current timer is disposed and a
                    // new one starts with a one-minute delay. Example: the period changes from 30
                    // to 10; the next tick sees it and skips the check; the next check runs a
                    // minute later, then every 10 minutes.
                    StartAlcoholVolumeCheckTimer();
                    return; // Прерываем выполнение текущей проверки
                }

                // Проверяем, включены ли уведомления
                if (!config.IsUseVolumeNotifications)
                {
                    // Уведомления отключены - не выполняем проверку
                    return;
                }

                // Проверяем условия для текущего терминала
                if (!ShouldCheckForCurrentTerminal(config, currentTerminalId))
                {
                    // Условия не выполнены - не выполняем проверку
                    return;
                }

                log.Value.Info("Performing alcohol volume check.");
                
                // Проверяем объем алкоголя в наличии без учета заказа
                bool hasSufficientAlcohol = volumeChecker.HasSufficientAlcoholVolume(null);
                
                // The message is added on every tick while stock stays short, so it repeats at the
                // configured period.
                if (!hasSufficientAlcohol)
                {
                    // Недостаточное количество алкоголя - показываем сообщение
                    PluginContext.Operations.AddErrorMessage(
                        UIResources.NotificationVolumeInOrdersTerminal,
                        UIResources.NotificationStrongAlcoholPluginName);
                    log.Value.Warn("Insufficient alcohol volume - error message displayed.");
                }
            }
            catch (Exception ex)
            {
                log.Value.Error($"Error in alcohol volume check: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Проверяет, нужно ли выполнять проверку объема для данного терминала
        /// </summary>
        /// <param name="config">Конфигурация</param>
        /// <param name="terminalId">ID терминала</param>
        /// <returns>True, если нужно проверять</returns>
        private bool ShouldCheckForCurrentTerminal(Config config, Guid terminalId)
        {
            // Strong alcohol support must be on before the terminal list is consulted.
            if (!config.IsUseStrongAlcohol)
                return false;

            // Проверяем наличие и заполненность списка терминалов из конфигурации
            if (config?.Terminals == null || !config.Terminals.Any())
            {
                log.Value.Info("Terminals configuration is empty.");
                return false;
            }

            // Ищем конфигурацию для текущего терминала
            var terminalConfig = config.Terminals.FirstOrDefault(t => t.Id == terminalId);

            if (terminalConfig == null)
            {
                log.Value.Info($"Terminal {terminalId} not found in configuration.");
                return false;
            }

            // Возвращаем значение IsEnabled терминала
            return terminalConfig.IsEnabled;
        }

        /// <summary>
        /// Освобождает ресурсы менеджера
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Stopping sets the timer field to null, so a second Dispose disposes nothing and
                // only logs again.
                StopAlcoholVolumeCheckTimer();

                log.Value.Info("AlcoholVolumeCheckManager disposed.");
            }
            catch (Exception ex)
            {
                log.Value.Error($"Error while disposing AlcoholVolumeCheckManager: {ex.Message}", ex);
            }
        }

        private void StopAlcoholVolumeCheckTimer()
        {
            try
            {
                checkAlcoholVolumeTimer?.Dispose();
                checkAlcoholVolumeTimer = null;
            }
            catch (Exception ex)
            {
                log.Value.Error($"Error while stopping alcohol volume check timer: {ex.Message}", ex);
            }
        }
    }
}
