using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;
using Brarovo.Front.Api.Data.Organization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers
{
	// ReSharper disable once ClassCanBeSealed.Global
	public class TerminalsActualizer
	{
		private readonly ITerminalsActualizerDependencies deps;

		public TerminalsActualizer(ITerminalsActualizerDependencies deps) {
			this.deps = deps;
		}

		public bool Actualize(Config config) {
			return Actualize(config, GetCurrentTerminals());
		}

		/// <summary>
		/// Returns null on failure, and Actualize treats null as "nothing to save".
		/// </summary>
		public List<ITerminal> GetCurrentTerminals() {
			try {
				var terminalGroup = deps.PluginOperations.Value.GetHostTerminalsGroup();
				return deps.PluginOperations.Value.GetTerminalsGroupTerminals(terminalGroup).ToList();
			}
			catch (Exception e) {
				deps.Log.Value.Error("Error while actualizing terminals configuration: " + e.Message, e);
				return null;
			}
		}

		// Returns true when the config cache was actualized (terminals added, removed or renamed)
		//  and must be saved.
		public bool Actualize(Config config, List<ITerminal> currentTerminals) {
			if (currentTerminals == null)
				return false;

			try {
				// Returning before touching the config keeps an empty host answer from wiping the
				// saved terminals.
				if (!currentTerminals.Any()) {
					deps.Log.Value.Warn("No terminals found in system.");
					return false;
				}

				// A missing list forces a save even when all counts are zero.
				var terminalsWasEmpty = config.Terminals == null;
				config.Terminals = config.Terminals ?? new List<TerminalConfigModel>();
				// On the first fill, every current terminal has just been added, so removing and
				// renaming are skipped.
				var isFirstActualize = !config.Terminals.Any();

				//trying to add new terminals in config
				var newCount = InitializeOrAddNewTerminals(config, currentTerminals);

				int removedCount;
				int renamedCount;

				if (!isFirstActualize)
					//trying to delete and rename terminals in config
					(removedCount, renamedCount) = UpdateTerminals(config, currentTerminals);
				else
				{
					removedCount = 0;
					renamedCount = 0;
				}

				if (!terminalsWasEmpty && newCount == 0 && removedCount == 0 && renamedCount == 0)
				{
					deps.Log.Value.Info($"Terminals actualized: total {config.Terminals.Count} terminals, no changes.");
					return false;
				}

				deps.Log.Value.Info($"Terminals actualized: total {config.Terminals.Count} terminals. Added: {newCount}, removed: {removedCount}, renamed: {renamedCount}.");
				return true;
			}
			catch (Exception e) {
				deps.Log.Value.Error("Error while actualizing terminals configuration: " + e.Message, e);
				return false;
			}
		}

		//Because we don't have enough information about first 3 localconfigs.xml versions where does not exist terminals configuration
		//	we need to add all terminals into config
		//But really now we need to add only new terminals
		//Especially if someone had restart of brarovo front below first version of this plugin
		private static int InitializeOrAddNewTerminals(Config config, List<ITerminal> currentTerminals) {
			// Matching is by Id only. New terminals get the config's IsAllTerminalsSelected as
			// their selection.
			var newTerminals = currentTerminals
				.Where(ct => config.Terminals.All(cfg => cfg.Id != ct.Id))
				.Select(t => new TerminalConfigModel(t.Id, t.Name, config.IsAllTerminalsSelected)).ToList();

			if (newTerminals.Any())
				config.Terminals.AddRange(newTerminals);

			return newTerminals.Count;
		}

		private static (int Removed, int Renamed) UpdateTerminals(Config config, List<ITerminal> currentTerminals)
		{
			// Removal runs first, so the rename loop only walks terminals that still exist. Any
			// terminal missing from the current list is dropped.
			var removed = config.Terminals.RemoveAll(ct => currentTerminals.All(t => t.Id != ct.Id));

			var renamed = 0;

			foreach (var configTerminal in config.Terminals)
			{
				var terminal = currentTerminals.FirstOrDefault(t => t.Id == configTerminal.Id);
				if (terminal != null && configTerminal.Name != terminal.Name)
				{
					configTerminal.Name = terminal.Name;
					renamed++;
				}
			}

			return (removed, renamed);
		}
	}
}
