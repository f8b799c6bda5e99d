namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
    using Brarovo.Front.Api.Data.Organization;

    /// <summary>
    /// Actualizes terminal configuration.
    /// </summary>
    public class TerminalsActualizer
    {
        /// <summary>
        /// The log.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(
            () => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());


        /// <summary>
        /// Performs actualization of terminals.
        /// </summary>
        public void Actualize(Config config)
        {
            try
            {
                var terminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();

                // Materialized once because the list is scanned for every configured terminal
                // below.
                var currentTerminals = PluginContext.Operations.GetTerminalsGroupTerminals(terminalsGroup).ToList();

                // An empty group returns early with the saved list untouched, so an empty host
                // answer never wipes the configured terminals.
                if (!currentTerminals.Any())
                {
                    this.log.Value.Warn("No terminals found in system.");
                    return;
                }

                // Computed before new terminals are added, because adding them makes the list
                // non-empty and the first run would then look like an update.
                var isInitializing = !config.Terminals.Any();

                // New terminals take their selection flag from IsAllTerminalsSelected; ids already
                // in the configuration are skipped, so a repeated run adds nothing twice.
                this.InitializeOrAddNewTerminals(config, currentTerminals);

                // if configuration for terminals was not empty we need to remove deleted terminals and change names of all present terminals if they were changed.
                if (!isInitializing)
                {
                    // On the first run every entry was just copied from the group, so there is
                    // nothing to remove or rename.
                    this.UpdateTerminals(config, currentTerminals);
                }

                this.log.Value.Info($"Terminals actualized: total {config.Terminals.Count} terminals.");
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the configuration may be left partly updated if
                // a step throws.
                this.log.Value.Error("Error while actualizing terminals configuration: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Adds new terminals or initializes configuration at first start after installation.
        /// </summary>
        /// <param name="config">Terminals configuration.</param>
        /// <param name="currentTerminals">Actual terminals in system group.</param>
        private void InitializeOrAddNewTerminals(Config config, List<ITerminal> currentTerminals)
        {
            // either initializing configuration for the first time after installation or we added the new terminals to group and need to add them to configuration.
            var cfgTerminals = currentTerminals
                .Where(ct => !config.Terminals.Any(cfg => cfg.Id == ct.Id)) // get except existing terminals.
                .Select(t => new TerminalConfigModel(t.Id, t.Name, config.IsAllTerminalsSelected)).ToList();

            if (cfgTerminals.Any())
            {
                config.Terminals.AddRange(cfgTerminals);
            }
        }

        /// <summary>
        /// Removes deleted terminals if any and changes the name of existing terminals if names were changed.
        /// </summary>
        /// <param name="config">Terminals configuration.</param>
        /// <param name="currentTerminals">Actual terminals in system group.</param>
        private void UpdateTerminals(Config config, List<ITerminal> currentTerminals)
        {
            // remove deleted terminals that absent in system terminals group.
            config.Terminals.RemoveAll(ct => currentTerminals.All(t => t.Id != ct.Id));

            // check in cycle to update names if they were changed.
            foreach (var configTerminal in config.Terminals)
            {
                // After RemoveAll each remaining entry has a matching id in the group.
                var terminal = currentTerminals.FirstOrDefault(t => t.Id == configTerminal.Id);

                if (terminal != null)
                {
                    // The group's name always wins over the saved one.
                    configTerminal.Name = terminal.Name;
                }
            }
        }
    }
}
