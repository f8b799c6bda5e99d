/*
 * Periodically deletes aged records from the plugin's local stores: keg-linked documents, OSU
 * documents with their common mark sales, withdrawal documents, opened strong alcohol bottles and
 * order sale data. A timer calls StartDeletingEntities every hour. Under one lock it checks that
 * settings came from the file, reads the storage limits and runs each cleaning through RunStage,
 * so a failure in one cleaning does not stop the next. Stage errors are kept in lastStageErrors,
 * so a repeated error is logged once and a recovery is logged when that stage next succeeds.
 * Dispose sets a flag under the same lock and waits for timer callbacks to finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Egais;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Managers
{
	public class CleanAlcoholMarkingPluginDbManager : IDisposable
	{
		/// <summary>
		/// Converted to milliseconds for the timer period: 1 hour gives 3,600,000 ms.
		/// </summary>
		private const int PeriodCleanEntitiesHours = 1;

		/// <summary>
		/// Null when the instance is built with startTimer false; Dispose checks for that case.
		/// </summary>
		private readonly Timer deletingEntitiesTimer;
		private readonly ICleanAlcoholMarkingPluginDbManagerDependencies deps;
		/// <summary>
		/// Serializes timer callbacks with each other and with Dispose, so two cleanings never
		/// overlap. The error state, currentStage and the skip flag are touched from within the
		/// locked run.
		/// </summary>
		private readonly object deletingLock = new object();

		/// <summary>
		/// Makes the default-config warning appear once per stretch of skipped cycles instead of
		/// every hour.
		/// </summary>
		private bool isSkipForDefaultConfigLogged;
		private bool isDisposed;

		public CleanAlcoholMarkingPluginDbManager(ICleanAlcoholMarkingPluginDbManagerDependencies deps)
			: this(deps, true)
		{
		}

		/// <summary>
		/// With startTimer false no timer is created, so cleaning runs only when
		/// StartDeletingEntities is called directly.
		/// </summary>
		internal CleanAlcoholMarkingPluginDbManager(ICleanAlcoholMarkingPluginDbManagerDependencies deps, bool startTimer)
		{
			this.deps = deps;

			if (startTimer)
			{
				// A due time of 0 runs the first cleaning at once on a pool thread, then once per
				// period.
				deletingEntitiesTimer = new Timer((obj) =>
				{
					StartDeletingEntities();
				}, null, 0, (int)TimeSpan.FromHours(PeriodCleanEntitiesHours).TotalMilliseconds);
			}
		}

		internal void StartDeletingEntities()
		{
			lock (deletingLock)
			{
				if (isDisposed)
					return;
				/*
				 * Каждая чистка выполняется независимо от остальных: ошибка в одной из них
				 * не должна приводить к пропуску выполнения остальных чисток. Об ошибках
				 * сообщается в лог с дедупликацией, чтобы не спамить каждый час.
				 */
				try
				{
					// One timestamp is taken per cycle and passed to every stage, so all stages
					// judge age against the same moment.
					var now = DateTime.Now;

					/*
					 * Если конфигурацию не удалось считать из файла, используются
					 * настройки по умолчанию, и ориентироваться на них при
					 * удалении данных нельзя: иначе чистка будет удалять данные по настройкам
					 * по умолчанию, а не по фактическим из файла. Пропускаем очередные циклы
					 * удаления до успешного считывания настроек.
					 */
					if (deps.ConfigService.Value.IsUsingDefaultInsteadOfFile())
					{
						if (!isSkipForDefaultConfigLogged)
						{
							isSkipForDefaultConfigLogged = true;
							deps.Log.Value.Warn("Cleaning of the plugin database is skipped: the config file was not read, default storage periods are in effect. Cleaning resumes when settings are read from the file.");
						}
						// Returning here skips every stage, including the error bookkeeping below.
						return;
					}

					if (isSkipForDefaultConfigLogged)
					{
						isSkipForDefaultConfigLogged = false;
						deps.Log.Value.Info("Cleaning of the plugin database is resumed: settings are read from the config file.");
					}

					// Any exception from reading the config or the limits here lands in the outer
					// catch under the "Config" stage name. Reaching this point clears a previous
					// Config error and logs the recovery.
					var appConfig = deps.ConfigService.Value.GetConfig();
					if (lastStageErrors.Remove(ConfigStage))
					{
						deps.Log.Value.Info("Cleaning of the plugin database (" + ConfigStage + ") is restored after error.");
					}
					var storageDaysLimit = appConfig.GetStorageDaysLimit();

					// Stage order matters: keg documents are cleaned before withdrawal documents,
					// which check whether their linked keg document still exists.
					RunStage("CleanBeerDocuments", () => CleanBeerDocuments(storageDaysLimit, now));
					RunStage("CleanOsuDocumentsAndCommonMarkSales", () => CleanOsuDocumentsAndCommonMarkSales(storageDaysLimit, now));
					RunStage("CleanWithdrawalDocuments", () => CleanWithdrawalDocuments(storageDaysLimit, now));

					// Bottle and order sale stages share this second limit, separate from the
					// document limit above.
					var storageDaysLimitOpenStrongAlcoholBottles = appConfig.GetStorageDaysLimitStrongAlcoholData();
					RunStage("CleanOpenForBottling", () => CleanOpenForBottling(storageDaysLimitOpenStrongAlcoholBottles, now));
					RunStage("CleanOrderSaleData", () => CleanOrderSaleData(storageDaysLimitOpenStrongAlcoholBottles, now));
				}
				catch (Exception e)
				{
					RecordStageError(ConfigStage, e);
				}
			}
		}

		// Название этапа и сообщения последней ошибки этапа (для дедупликации сообщений в логе)
		private const string ConfigStage = "Config";
		/// <summary>
		/// Set only while RunStage runs a cleaning, so progress logging can tell which stage it
		/// belongs to.
		/// </summary>
		private string currentStage;
		/// <summary>
		/// Keyed by stage name, including "Config"; holds the last logged error text of each stage
		/// that is currently failing.
		/// </summary>
		private readonly Dictionary<string, string> lastStageErrors = new Dictionary<string, string>();

		/// <summary>
		/// Runs one cleaning and catches its exception, so the caller moves on to the next stage. A
		/// success after a recorded error removes the entry and logs the recovery once.
		/// </summary>
		private void RunStage(string stage, Action clean)
		{
			currentStage = stage;
			try
			{
				clean();
				if (lastStageErrors.Remove(stage))
				{
					deps.Log.Value.Info($"Cleaning of the plugin database ({stage}) is restored after error.");
				}
			}
			catch (Exception e)
			{
				RecordStageError(stage, e);
			}
			finally
			{
				// Cleared in finally so progress messages logged outside any stage are never
				// suppressed by a stale name.
				currentStage = null;
			}
		}

		private void RecordStageError(string stage, Exception e)
		{
			// Type and message together form the dedup key: the same exception type with the same
			// text each hour is logged once, while a new text is logged again and replaces the
			// stored one.
			var message = e.GetType().FullName + ": " + e.Message;
			if (lastStageErrors.TryGetValue(stage, out var lastMessage) && lastMessage == message)
			{
				// Повторная ошибка на том же этапе - не спамим лог
				return;
			}
			lastStageErrors[stage] = message;
			deps.Log.Value.Error($"Error while deleting documents ({stage})! The same error is not repeated in the log until the stage succeeds.", e);
		}

		// Информационные сообщения о ходе чистки не пишутся, пока этот этап находится в состоянии ошибки
		private void LogStageProgress(string message)
		{
			// Outside a stage, or while the stage has no recorded error, the message is written.
			// The final "deleted" messages in each cleaning call the log directly and are not
			// suppressed.
			if (currentStage == null || !lastStageErrors.ContainsKey(currentStage))
			{
				deps.Log.Value.Info(message);
			}
		}

		/// <summary>
		/// Selects Sent documents whose RequestDateTime plus the limit has passed. With a 30-day
		/// limit, a request made on day 0 at 10:00 qualifies from day 30 at 10:00. Documents
		/// without RequestDateTime are kept.
		/// </summary>
		internal void CleanBeerDocuments(int storageDaysLimit, DateTime now)
		{
			var allDocuments = deps.KegDataContext.Value.GetAllDocuments();

			var allBeerDocumentsToDelete = allDocuments
				.Where(d =>
				{
					if (d.ChestnyZnakState == ChestnyZnakDocumentInfoState.Sent)
					{
						if (d.RequestDateTime.HasValue)
						{
							if (d.RequestDateTime.Value.AddDays(storageDaysLimit) <= now)
							{
								return true;
							}
						}
					}
					return false;
				}).ToList();

			var allDocumentsDict = allDocuments.ToDictionary(d => d.Id);
			var connectedDocuments = new List<IChestnyZnakDocumentInfoEntityItem>();
			var addedDocumentIds = new HashSet<Guid>();
			// Walks each selected document's BaseDocumentId chain upward and collects every
			// ancestor found. Given A based on B and B based on C, deleting A also deletes B and
			// C.
			foreach (var item in allBeerDocumentsToDelete)
			{
				var connectedDocumentId = item.BaseDocumentId;
				while (connectedDocumentId.HasValue)
				{
					// The walk stops at a base id that is not among the loaded documents.
					// addedDocumentIds stops it at an ancestor already collected, which also ends
					// cycles.
					if (allDocumentsDict.TryGetValue(connectedDocumentId.Value, out var connectedDocument) &&
						addedDocumentIds.Add(connectedDocument.Id))
					{
						connectedDocuments.Add(connectedDocument);
						connectedDocumentId = connectedDocument.BaseDocumentId;
					}
					else
					{
						break;
					}
				}
			}

			// Ancestors are deleted only when at least one expired document exists.
			if (allBeerDocumentsToDelete.Any())
			{
				allBeerDocumentsToDelete.AddRange(connectedDocuments);

				LogStageProgress($"Start deleting documents keg connection. Count: [{allBeerDocumentsToDelete.Count}], storage days limit: [{storageDaysLimit}].");

				deps.KegDataContext.Value.RemoveDocuments(allBeerDocumentsToDelete.Select(d => d.Id).ToList());
				deps.Log.Value.Info($"Documents keg connection in count [{allBeerDocumentsToDelete.Count}] deleted.");
			}
		}

		/// <summary>
		/// Sales must be removed first: an OSU document is deleted only when no sale points to it.
		/// </summary>
		internal void CleanOsuDocumentsAndCommonMarkSales(int storageDaysLimit, DateTime now)
		{
			var expiredOsuDocumentIds = new HashSet<Guid>(deps.CommonMarkDataContext.Value.GetAllOsuDocuments()
				.Where(x =>
				{
					if (x.State == ChestnyZnakDocumentInfoState.Sent)
					{
						if (x.RequestDateTime.HasValue)
						{
							if (x.RequestDateTime.Value.AddDays(storageDaysLimit) <= now)
							{
								return true;
							}
						}
					}
					return false;
				}).Select(x => x.Id));

			// Only sales tied to an expired Sent OSU document are removed. Sales with no
			// DocumentId are kept.
			var allCommonMarkSalesToDelete = deps.CommonMarkDataContext.Value.GetCommonMarkSales()
				.Where(s =>
				{
					if (s.DocumentId.HasValue)
					{
						return expiredOsuDocumentIds.Contains(s.DocumentId.Value);
					}
					return false;
				}).ToList();

			if (allCommonMarkSalesToDelete.Any())
			{
				LogStageProgress($"Start deleting common mark sales. Count: [{allCommonMarkSalesToDelete.Count}], storage days limit: [{storageDaysLimit}].");

				deps.CommonMarkDataContext.Value.RemoveCommonMarkSales(allCommonMarkSalesToDelete.Select(d => d.Id).ToList());
				deps.Log.Value.Info($"Common mark sales in count [{allCommonMarkSalesToDelete.Count}] deleted.");
			}

			// Sales are read again after the removal above, so the sales just deleted no longer
			// protect their documents.
			var documentIdsWithSales = new HashSet<Guid>(
				deps.CommonMarkDataContext.Value.GetCommonMarkSales()
					.Where(s => s.DocumentId.HasValue)
					.Select(s => s.DocumentId.Value));

			var allOsuDocumentsToDelete = deps.CommonMarkDataContext.Value.GetAllOsuDocuments()
				.Where(d =>
				{
					// Only these four states are eligible. A document in any other state is kept
					// however old it is.
					if (d.State == ChestnyZnakDocumentInfoState.None ||
						d.State == ChestnyZnakDocumentInfoState.Error ||
						d.State == ChestnyZnakDocumentInfoState.Sent ||
						d.State == ChestnyZnakDocumentInfoState.Finished)
					{
						if (!documentIdsWithSales.Contains(d.Id))
						{
							if (d.RequestDateTime.HasValue)
							{
								if (d.RequestDateTime.Value.AddDays(storageDaysLimit) <= now)
								{
									return true;
								}
							}
						}
					}
					return false;
				}).ToList();

			if (allOsuDocumentsToDelete.Any())
			{
				LogStageProgress($"Start deleting osu documents. Count: [{allOsuDocumentsToDelete.Count}], storage days limit: [{storageDaysLimit}].");

				deps.CommonMarkDataContext.Value.RemoveOsuDocuments(allOsuDocumentsToDelete.Select(d => d.Id).ToList());
				deps.Log.Value.Info($"Osu documents in count [{allOsuDocumentsToDelete.Count}] deleted.");
			}
		}

		/// <summary>
		/// Keg documents are read fresh into a dictionary keyed by id for the link check below.
		/// </summary>
		internal void CleanWithdrawalDocuments(int storageDaysLimit, DateTime now)
		{
			var allKegDocumentsList = deps.KegDataContext.Value.GetAllDocuments().ToDictionary(i => i.Id, j => j);

			var allWithdrawalDocumentsToDelete = deps.CommonMarkDataContext.Value.GetAllWithdrawalDocuments()
				.Where(d =>
				{
					// Sent documents age by RequestDateTime. NoSalesHavePerformed documents age by
					// CreationDateTime and also need either no tap document link or a link to a
					// keg document that no longer exists.
					if ((d.State == ChestnyZnakDocumentInfoState.Sent && d.RequestDateTime.HasValue && d.RequestDateTime.Value.AddDays(storageDaysLimit) <= now) ||
						(d.State == ChestnyZnakDocumentInfoState.NoSalesHavePerformed && d.CreationDateTime.AddDays(storageDaysLimit) <= now && (!d.ConnectToTapDocumentId.HasValue || !allKegDocumentsList.ContainsKey(d.ConnectToTapDocumentId.Value))))
					{
						return true;
					}
					return false;
				}).ToList();

			if (allWithdrawalDocumentsToDelete.Any())
			{
				LogStageProgress($"Start deleting withdrawal documents. Count: [{allWithdrawalDocumentsToDelete.Count}], storage days limit: [{storageDaysLimit}].");

				deps.CommonMarkDataContext.Value.RemoveWithdrawalDocuments(allWithdrawalDocumentsToDelete.Select(d => d.Id).ToList());
				deps.Log.Value.Info($"Withdrawal documents in count [{allWithdrawalDocumentsToDelete.Count}] deleted.");
			}
		}

		/// <summary>
		/// A bottle qualifies when it is empty or inactive in both UTM and Front, and its age has
		/// passed the limit. Age comes from LastOperationDate, or from OpeningDate when there is no
		/// operation; a bottle with neither date is kept.
		/// </summary>
		internal void CleanOpenForBottling(int storageDaysLimitOpenStrongAlcoholBottles, DateTime now)
		{
			var allOpenForBottlingsToDelete = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
				.Where(x =>
				{
					//если стекло пустое или оно не в сервере и не во Front, то согласно графика периода хранения данных нужно удалить
					if ((!x.ContainsAvailableVolume() || (!x.IsActiveInUtm && !x.IsActiveInFront)) &&
					    ((x.LastOperationDate != null && x.LastOperationDate.Value.AddDays(storageDaysLimitOpenStrongAlcoholBottles) <= now) ||
					     (x.LastOperationDate == null && x.OpeningDate != null && x.OpeningDate.Value.AddDays(storageDaysLimitOpenStrongAlcoholBottles) <= now)))
					{
						return true;
					}

					return false;
				}).ToList();

			if (allOpenForBottlingsToDelete.Any())
			{
				LogStageProgress($"Start deleting entities of OpenForBottling. Count: [{allOpenForBottlingsToDelete.Count}], storage days limit: [{storageDaysLimitOpenStrongAlcoholBottles}].");

				// The status is queued before the rows are removed. SendExciseStatusDataToServer
				// catches its own errors, so deletion goes ahead even when queuing fails.
				SendExciseStatusDataToServer(allOpenForBottlingsToDelete);

				deps.OpenForBottlingDbOperations.Value.RemoveOpenForBottling(allOpenForBottlingsToDelete.Select(d => d.Id).ToList());
				deps.Log.Value.Info($"Open strong alcohol bottles in count [{allOpenForBottlingsToDelete.Count}] deleted.");

				// Each removed bottle is logged separately after the removal, so its stamp and
				// dates are kept in the log.
				allOpenForBottlingsToDelete.ForEach(i =>
					deps.Log.Value.Info($"-- bottle deleted: Id = [{i.Id}], ExciseStamp = [{i.ExciseStamp}], ProductId = [{i.ProductId}], Name = [{i.Name}], OpeningDate: [{i.OpeningDate}], LastOperationDate [{i.LastOperationDate}], IsActiveInUtm: [{i.IsActiveInUtm}], IsActiveInFront: [{i.IsActiveInFront}].")
				);
			}
		}

		internal void CleanOrderSaleData(int storageDaysLimitOpenStrongAlcoholBottles, DateTime now)
		{
			var allOpenForBottlingsToDelete = deps.OrderSaleDataDbOperations.Value.GetAllOrderSaleData()
				.Where(x =>
				{
					// Records without ChequeDate are kept. Records sent to the server use the
					// configured limit; unsent ones use a fixed 180 days from the cheque date.
					if (x.ChequeDate != null && (x.IsSentToServer ? (x.ChequeDate.Value.AddDays(storageDaysLimitOpenStrongAlcoholBottles) <= now) : (x.ChequeDate.Value.AddDays(180) <= now)))
					{
						return true;
					}

					return false;
				}).ToList();

			if (allOpenForBottlingsToDelete.Any())
			{
				LogStageProgress($"Start deleting order sale data. Count: [{allOpenForBottlingsToDelete.Count}], storage days limit: [{storageDaysLimitOpenStrongAlcoholBottles}].");

				deps.OrderSaleDataDbOperations.Value.RemoveOrderSaleData(allOpenForBottlingsToDelete.Select(d => d.Id).ToList());
				deps.Log.Value.Info($"Order sale data in count [{allOpenForBottlingsToDelete.Count}] deleted.");

				allOpenForBottlingsToDelete.ForEach(i =>
					deps.Log.Value.Info($"-- data deleted: Id = [{i.Id}], OrderId = [{i.OrderId}], ExciseStamp = [{i.ExciseStamp}], ProductId = [{i.ProductId}], MenuItemId = [{i.MenuItemId}], ChequeDate = [{i.ChequeDate}].")
				);
			}
		}

		/// <summary>
		/// Queues one status entry per bottle, then marks those stamps as sent in the local store.
		/// Errors are logged and shown to the user but not rethrown, so RunStage does not record
		/// them as a stage failure.
		/// </summary>
		internal void SendExciseStatusDataToServer(IList<IOpenForBottlingEntityItem> openForBottlings)
		{
			try
			{
				var appConfig = deps.ConfigService.Value.GetConfig();
				// Without FsrarId nothing is queued and no stamp is marked as sent.
				if (string.IsNullOrEmpty(appConfig.FsrarId))
				{
					deps.Log.Value.Info("FsrarId is not set in config, cannot send excise stamps status data to server.");
					deps.PluginOperations.Value.AddErrorMessage(
						UIResources.ErrorInExecutingStrongAlcoholOperation,
						UIResources.CouldNotSendExciseStatusDataCauseEmptyFSRAR);
					return;
				}

				LogStageProgress($"Sending to server excise stamps status {ExciseStatus.PENDINGFORSALE} data");

				// Each entry is built from the bottle's stamp, the configured FsrarId, the
				// PENDINGFORSALE status and the current time.
				deps.PluginOperations.Value.AddEgaisMarkStatusIntoQueue(
					openForBottlings
						.Select(x => (x.ExciseStamp, appConfig.FsrarId, ExciseStatus.PENDINGFORSALE, DateTime.Now))
						.ToList());

				LogStageProgress("Successfully sent to server excise stamps status data");

				// The stamps are marked only after queuing returns without an exception.
				deps.OpenForBottlingDbOperations.Value.UpdateExciseStampsIsSentToServer(
					openForBottlings.Select(x => x.ExciseStamp).ToList(), true);

				LogStageProgress("Successfully updated local db");
			}
			catch (Exception e)
			{
				deps.Log.Value.Error("Error while SendExciseStatusDataToServer.", e);
				deps.PluginOperations.Value.AddErrorMessage(
					UIResources.ErrorInExecutingStrongAlcoholOperation,
					UIResources.CouldNotSendExciseStatusData);
			}
		}

		public void Dispose()
		{
			// The flag, set under the lock, waits for a cleaning in progress and stops one the timer
			// queued but had not started: Mono's Timer.Dispose(WaitHandle) does not wait for either.
			// So none runs after the plug-in has stopped.
			lock (deletingLock)
				isDisposed = true;
			// With no timer, setting the flag under the lock is all that is needed.
			if (deletingEntitiesTimer == null)
				return;
			using (var callbacksDone = new ManualResetEvent(false))
			{
				// The handle is awaited only when Dispose returns true, meaning the timer accepted
				// it for signalling.
				if (deletingEntitiesTimer.Dispose(callbacksDone))
					callbacksDone.WaitOne();
			}
		}
	}
}
