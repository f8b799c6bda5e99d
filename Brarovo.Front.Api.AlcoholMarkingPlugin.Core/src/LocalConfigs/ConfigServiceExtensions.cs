namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs
{
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// Extensions for <see cref="IConfigService"/>.
    /// </summary>
    public static class ConfigServiceExtensions
    {
        /// <summary>
        /// Atomically updates plugin configuration.
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="configService" /> is <see langword="null" />.
        /// -or-
        /// <paramref name="apply" /> is <see langword="null" />.
        /// </exception>
        public static void UpdateConfig(
            this IConfigService configService,
            (Guid TerminalId, bool IgnoreTerminalValue) terminal,
            Action<Config> apply,
            bool checkConfigState = false)
        {
            // This check has to stay here. The lambda passed below is never null, so
            // TryUpdateConfig's own check cannot catch a null apply. configService is checked
            // there.
            if (apply == null)
                throw new ArgumentNullException(nameof(apply));

            // The wrapper always returns true, so the config is always saved after apply runs. The
            // bool result is discarded.
            configService.TryUpdateConfig(
                terminal,
                config =>
                {
                    apply(config);
                    return true;
                },
                checkConfigState);
        }

        /// <summary>
        /// Atomically updates plugin configuration with ability to abort changes.
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="configService" /> is <see langword="null" />.
        /// -or-
        /// <paramref name="apply" /> is <see langword="null" />.
        /// </exception>
        public static bool TryUpdateConfig(
            this IConfigService configService,
            (Guid TerminalId, bool IgnoreTerminalValue) terminal,
            Func<Config, bool> apply,
            bool checkConfigState = false,
            bool logOnUnchanged = true)
        {
            if (configService == null)
                throw new ArgumentNullException(nameof(configService));
            if (apply == null)
                throw new ArgumentNullException(nameof(apply));

            // This service does the read, apply and save itself. The steps below are used for any
            // other implementation.
            if (configService is MainTerminalConfigService mainService)
                return mainService.TryUpdateConfigLocked(terminal, apply, checkConfigState, logOnUnchanged);

            // Nothing in this method locks between reading the config and saving it.
            Config config = configService.GetConfig();
            // Returning false skips SaveConfig, so the change is not written.
            if (!apply(config))
                return false;

            configService.SaveConfig(config, terminal, checkConfigState);
            return true;
        }
    }
}
