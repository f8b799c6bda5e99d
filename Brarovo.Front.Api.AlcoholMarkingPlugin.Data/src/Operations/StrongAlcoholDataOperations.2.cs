/*
 * Checks whether the open-for-bottling excise stamps of given products are still active in the
 * front, saves that availability locally, and queues status updates. The check is
 * PluginContext.Operations.ExistsEgaisMarkInfo. When it throws an EgaisDataException, stamps
 * listed as invalid or with empty volume are marked unavailable and queued as NotActual. The
 * remaining stamps are marked available, and those that were inactive in front but active in UTM
 * are queued as Used. SendToServer needs an FsrarId in config, queues the statuses, then marks the
 * stamps as sent locally, and reports any failure as a UI error instead of throwing.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Linq;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Exceptions;
using ExciseStatus = Brarovo.Front.Api.Data.Egais.ExciseStatus;
using UIResources = Brarovo.Front.Api.AlcoholMarkingPlugin.Localization.UIResources;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;

// ReSharper disable LoopCanBeConvertedToQuery
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Operations
{
	public sealed class StrongAlcoholDataOperations : IStrongAlcoholDataOperations
	{
		private readonly Lazy<ILogAlcoholMarkingPlugin> log
			= new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

		private readonly Lazy<IOpenForBottlingDbOperations> openForBottlingDbOperations =
			new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
		
		private readonly Lazy<IConfigService> configService =
			new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());

		/// <summary>
		/// With no productIds, nothing matches and the method returns early.
		/// </summary>
		public void ActualizeIsActiveInFrontExciseStamps(params Guid[] productIds)
		{
			var config = configService.Value.GetConfig();
			var checkAfterDays = config.NoNeedCheckExciseStampIsActiveInFrontAfterDays;

			var openForBottlingEntityItems = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts();

			// Deferred query over the list loaded at the start of the call; it is enumerated again
			// when picking stamps to send as Used.
			var items = openForBottlingEntityItems
				.Where(x => productIds.Contains(x.ProductId) && x.IsAvailableVolumeByOpeningDate(checkAfterDays));

			var exciseStamps = items.Select(x => x.ExciseStamp).ToList();
			if (!exciseStamps.Any())
				return;

			var noActiveInFrontExciseStamps = new List<string>();
			try
			{
				// If no exception is thrown, every collected stamp is treated as active.
				PluginContext.Operations.ExistsEgaisMarkInfo(exciseStamps, config.FsrarId);
			}
			catch (EgaisDataException ex)
			{
				// A stamp counts as inactive if it appears in either exception list; each list may
				// be null.
				noActiveInFrontExciseStamps = exciseStamps
					.Where(x => (ex.ExciseStamps != null && ex.ExciseStamps.Contains(x)) ||
					            (ex.ExciseStampsEmptyVolumes != null && ex.ExciseStampsEmptyVolumes.Contains(x))).ToList();
				if (noActiveInFrontExciseStamps.Any())
				{
					log.Value.Info($"IsActiveInFront: False for {string.Join(", ", noActiveInFrontExciseStamps)}");
					openForBottlingDbOperations.Value.UpdateExciseStampsAvailabilityInFront(noActiveInFrontExciseStamps, false);
					SendToServer(noActiveInFrontExciseStamps, ExciseStatus.NotActual);
				}
			}
				
			// E.g. stamps A, B, C with B in the exception leave A and C available.
			var availableExciseStamps = exciseStamps.Except(noActiveInFrontExciseStamps).ToList();
			if (!availableExciseStamps.Any())
				return;

			openForBottlingDbOperations.Value.UpdateExciseStampsAvailabilityInFront(availableExciseStamps, true);
			log.Value.Info($"IsActiveInFront: True for {string.Join(", ", availableExciseStamps)}");
			
			// IsActiveInFront is read from the entities loaded at the start of the call, so only
			// stamps that were inactive in front and are active in UTM are queued as Used.
			var notSendToServerAndActiveInUtmExciseStamps = items
				.Where(x => availableExciseStamps.Contains(x.ExciseStamp) && !x.IsActiveInFront && x.IsActiveInUtm).Select(x => x.ExciseStamp).ToList();
			if (notSendToServerAndActiveInUtmExciseStamps.Any())
			{
				SendToServer(notSendToServerAndActiveInUtmExciseStamps, ExciseStatus.Used);
			}
		}

		/// <summary>
		/// Sends a batch of stamps with one status. Errors are logged and shown to the user, never
		/// rethrown.
		/// </summary>
		private void SendToServer(List<string> exciseStamps, ExciseStatus status)
		{
			Config config;
			DateTime now;

			try
			{
				config = configService.Value.GetConfig();

				if(string.IsNullOrEmpty(config.FsrarId))
				{
					log.Value.Info("FsrarId is not set in config, cannot send excise stamps status data to server.");
					PluginContext.Operations.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation, UIResources.CouldNotSendExciseStatusDataCauseEmptyFSRAR);
					return;
				}

				// One timestamp is shared by every stamp in the batch.
				now = DateTime.Now;

				var markStatusesList = exciseStamps.Select(x => (x,
					config.FsrarId,
					status,
					now)).ToList();
				
				log.Value.Info($"Sending to server excise stamps status {status} data");
				PluginContext.Operations.AddEgaisMarkStatusIntoQueue(markStatusesList);

				log.Value.Info($"Successfully sent to server excise stamps status data, updating local db:{Environment.NewLine}{string.Join(Environment.NewLine, exciseStamps)}");
				// The local sent flag is set only after queuing succeeds; if queuing throws, the
				// stamps stay unmarked.
				openForBottlingDbOperations.Value.UpdateExciseStampsIsSentToServer(exciseStamps, true);
				log.Value.Info("Successfully updated local db");
			}
			catch (Exception ex)
			{
				log.Value.Error("Error while SendToServer.", ex);
				PluginContext.Operations.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation, UIResources.CouldNotSendExciseStatusData);
			}
		}
	}
}
