/*
 * Periodically purges stale records from the plugin's local storage: obsoleted keg documents with
 * their base-document chains, old marked-goods sales and the OSU documents they no longer cover,
 * old withdrawal documents, opened strong-alcohol bottles, and strong-alcohol order sale data. The
 * timer created in the constructor fires at once and then hourly, and each tick runs
 * StartDeletingEntities. That method reads the config once and calls the cleaners in a fixed order
 * under a lock. Before bottles are deleted, their excise stamps are queued with a discontinued
 * status. Dispose stops further ticks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Entities;
using Brarovo.Front.Api.Data.Egais;
using Enums = Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Managers
{
	/// <summary>
	/// Предназначен для очистки базы данных
	/// </summary>
	public class CleanAlcoholMarkingPluginDbManager : IDisposable
	{
		/// <summary>
		/// Each dependency is resolved from ContainerService on first access to Value, which in
		/// practice is during the first timer callback rather than at construction.
		/// </summary>
		private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() =>
			ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
		private readonly Lazy<IKegTapAndAmountDbOperations> kegDataContext = new Lazy<IKegTapAndAmountDbOperations>(() =>
			ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());
		private readonly Lazy<ICommonMarkDbOperations> commonMarkDataContext = new Lazy<ICommonMarkDbOperations>(() =>
			ContainerService.Instance.Resolve<ICommonMarkDbOperations>());
		private readonly Lazy<IConfigService> configService = new Lazy<IConfigService>(() =>
			ContainerService.Instance.Resolve<IConfigService>());
		private readonly Lazy<IOpenForBottlingDbOperations> openForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(() =>
			ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
		private readonly Lazy<IOrderSaleDataDbOperations> orderSaleDataDbOperations = new Lazy<IOrderSaleDataDbOperations>(() =>
			ContainerService.Instance.Resolve<IOrderSaleDataDbOperations>());

		/// <summary>
		/// Период проверки на удаление устаревших данных
		/// </summary>
		private const int PeriodCleanEntitiesHours = 1;

		/// <summary>
		/// Таймер для проверки необходимости удаления устаревших данных
		/// </summary>
		private readonly Timer deletingEntitiesTimer;

		/// <summary>
		/// Timer callbacks run on thread-pool threads and can overlap if a pass takes longer than
		/// the period, so this lock makes passes run one after another.
		/// </summary>
		private readonly object deletingLock = new object();

		/// <summary>
		/// Конструктор
		/// </summary>
		public CleanAlcoholMarkingPluginDbManager()
		{
			// A due time of 0 starts the first pass right away on a pool thread, and the period is
			// 1 hour, or 3,600,000 ms, which fits in an int. The field keeps the timer referenced
			// until Dispose.
			deletingEntitiesTimer = new Timer(_ => StartDeletingEntities(), null, 0,
				(int) TimeSpan.FromHours(PeriodCleanEntitiesHours).TotalMilliseconds);
		}

		private void StartDeletingEntities()
		{
			lock (deletingLock)
			{
				try
				{
					log.Value.Info("Start deleting entities.");
					// One captured moment is shared by every cleaner, so all age checks in a pass
					// use the same cutoff.
					var now = DateTime.Now;
					var config = configService.Value.GetConfig();

					// The order matters: CleanWithdrawalDocuments re-reads keg documents after
					// this call has removed some. A failed withdrawal linked to a keg document
					// deleted here can therefore qualify in the same pass.
					CleanBeerDocuments(config.StorageDaysLimit, now);
					CleanOsuDocumentsAndCommonMarkSales(config.StorageDaysLimit, now);
					CleanWithdrawalDocuments(config.StorageDaysLimit, now);

					// Strong-alcohol data is kept at least 30 days. A configured 7 becomes 30,
					// while 45 stays 45.
					var storageDaysLimitStrongAlcoholData = config.StorageDaysLimitStrongAlcoholData < 30
						? 30
						: config.StorageDaysLimitStrongAlcoholData;
					log.Value.Info($"Started cleaning strong alcohol data with storage limit in days: {storageDaysLimitStrongAlcoholData}");
					CleanOpenForBottling(storageDaysLimitStrongAlcoholData, now);
					CleanOrderSaleData(storageDaysLimitStrongAlcoholData, now);
				}
				catch (Exception ex)
				{
					// Any exception skips the remaining cleaners for this pass, and the next tick
					// retries an hour later.
					log.Value.Error("Error while deleting documents!", ex);
				}
			}
		}

		/// <summary>
		/// Очищает документы по пиву
		/// </summary>
		/// <param name="storageDaysLimit">Срок хранения в днях</param>
		/// <param name="now">Текущая дата-время</param>
		private void CleanBeerDocuments(int storageDaysLimit, DateTime now)
		{
			var allKegDocuments = kegDataContext.Value.GetAllDocuments();
			// A document qualifies when it is Obsoleted and its request time plus the limit has
			// passed. With a 10-day limit, a request at noon on the 1st becomes eligible at noon
			// on the 11th. Documents without a request time are never selected here.
			var oldKegDocuments = allKegDocuments.Where(d =>
					d.ChestnyZnakState == Enums.ChestnyZnakDocumentInfoState.Obsoleted &&
					d.RequestDateTime != null &&
					d.RequestDateTime.Value.AddDays(storageDaysLimit) <= now)
				.ToList();
			// ToDictionary throws on a duplicate Id, which would end the whole pass through the
			// catch in StartDeletingEntities.
			var allKegDocumentsList =
				allKegDocuments.ToDictionary(i => i.Id, j => j); // для получения документа по ID без перебора всего списка
			var baseDocuments = new List<IChestnyZnakDocumentInfoEntityItem>();

			foreach (var oldKegDocument in oldKegDocuments)
			{
				var baseDocumentId = oldKegDocument.BaseDocumentId;
				// Follows the BaseDocumentId chain upward and collects every ancestor, whatever
				// its state or age, so it is deleted together with the old document.
				while (baseDocumentId != null)
				{
					// The walk stops at an id with no stored document or at an ancestor already
					// collected. That also ends reference cycles and chains shared by two old
					// documents.
					if (allKegDocumentsList.TryGetValue(baseDocumentId.Value, out var baseDocument) &&
						baseDocuments.All(i => i.Id != baseDocument.Id)) // исключить циклическую ссылку
					{
						baseDocuments.Add(baseDocument);
						baseDocumentId = baseDocument.BaseDocumentId;
					}
					else
						baseDocumentId = null;
				}
			}

			// With no old documents the ancestor list is also empty, so nothing is removed.
			if (oldKegDocuments.Any())
			{
				oldKegDocuments.AddRange(baseDocuments);
				kegDataContext.Value.RemoveDocuments(oldKegDocuments.Select(d => d.Id).ToList());
				log.Value.Info($"Documents keg connection in count [{oldKegDocuments.Count}] deleted.");
			}
			else
				log.Value.Info("Documents keg connection for deleting not found.");
		}

		/// <summary>
		/// Очищает документы и связанные с ними продажи по маркированному товару
		/// </summary>
		/// <param name="storageDaysLimit">Срок хранения в днях</param>
		/// <param name="now">Текущая дата-время</param>
		private void CleanOsuDocumentsAndCommonMarkSales(int storageDaysLimit, DateTime now)
		{
			var commonMarkDocuments = commonMarkDataContext.Value.GetAllOsuDocuments();
			var obsoletedCommonMarkDocuments = commonMarkDocuments
				.Where(x => x.State == Enums.ChestnyZnakDocumentInfoState.Obsoleted)
				.ToList();
			var obsoletedCommonMarkSalesList = new List<ICommonMarkSaleEntityItem>();
			foreach (var sale in
				commonMarkDataContext.Value.GetCommonMarkSales().Where(s => s.DocumentId != null))
			{
				// Only Obsoleted documents are searched, so sales tied to documents in any other
				// state are kept. SingleOrDefault throws if two obsoleted documents share an id.
				var document =
					obsoletedCommonMarkDocuments.SingleOrDefault(d => d.Id == sale.DocumentId);
				if (document?.RequestDateTime != null &&
					(document.RequestDateTime.Value.AddDays(storageDaysLimit) <= now))
					obsoletedCommonMarkSalesList.Add(sale);
			}

			if (obsoletedCommonMarkSalesList.Any())
			{
				commonMarkDataContext.Value.RemoveCommonMarkSales(
					obsoletedCommonMarkSalesList.Select(d => d.Id).ToList());
				log.Value.Info($"Common mark sales in count [{obsoletedCommonMarkSalesList.Count}] deleted.");
			}
			else
				log.Value.Info("Sales for deleting not found.");

			// получить непокрытые документы
			var saleList = commonMarkDataContext.Value.GetCommonMarkSales().Where(s => s.DocumentId != null).ToList();
			// Sales are re-read after the deletion above, so documents whose last sales were just
			// removed count as uncovered. A document is removed if it is Processed, Obsoleted or
			// Disapproved, no remaining sale points to it, and its request time plus the limit has
			// passed.
			var osuDocumentsList = commonMarkDataContext.Value.GetAllOsuDocuments().Where(x =>
					(x.State == Enums.ChestnyZnakDocumentInfoState.Processed ||
					 x.State == Enums.ChestnyZnakDocumentInfoState.Obsoleted ||
					 x.State == Enums.ChestnyZnakDocumentInfoState.Disapproved) &&
					saleList.All(s => s.DocumentId != x.Id) &&
					x.RequestDateTime != null &&
					x.RequestDateTime.Value.AddDays(storageDaysLimit) <= now)
				.ToList();

			if (osuDocumentsList.Any())
			{
				commonMarkDataContext.Value.RemoveOsuDocuments(osuDocumentsList.Select(d => d.Id).ToList());
				log.Value.Info($"Osu documents in count [{osuDocumentsList.Count}] deleted.");
			}
			else
				log.Value.Info("Osu documents for deleting not found.");
		}

		/// <summary>
		/// Очищает документы по выводу из оборота
		/// </summary>
		/// <param name="storageDaysLimit">Срок хранения в днях</param>
		/// <param name="now">Текущая дата-время</param>
		private void CleanWithdrawalDocuments(int storageDaysLimit, DateTime now)
		{
			// Keg documents are fetched fresh, so this reflects removals made by
			// CleanBeerDocuments in the same pass.
			var allKegDocumentsList = kegDataContext.Value.GetAllDocuments().ToDictionary(i => i.Id, j => j);
			// There are two cases. Obsoleted withdrawals age from their request time. Failed ones
			// age from their creation time and are removed only when they have no linked keg
			// document or the linked one no longer exists.
			var oldWithdrawalDocuments = commonMarkDataContext.Value.GetAllWithdrawalDocuments().Where(d =>
					(d.State == Enums.ChestnyZnakDocumentInfoState.Obsoleted &&
					 d.RequestDateTime != null &&
					 d.RequestDateTime.Value.AddDays(storageDaysLimit) <= now) ||
					(d.State == Enums.ChestnyZnakDocumentInfoState.Failed &&
					 d.CreationDateTime.AddDays(storageDaysLimit) <= now &&
					 (d.ConnectToTapDocumentId == null ||
					  !allKegDocumentsList.ContainsKey(d.ConnectToTapDocumentId
						  .Value)))) // не удалять неотправленные кеги к сливам
				.ToList();

			if (oldWithdrawalDocuments.Any())
			{
				commonMarkDataContext.Value.RemoveWithdrawalDocuments(oldWithdrawalDocuments.Select(d => d.Id).ToList());
				log.Value.Info($"Withdrawal documents in count [{oldWithdrawalDocuments.Count}] deleted.");
			}
			else
				log.Value.Info("Withdrawal documents for deleting not found.");
		}

		/// <summary>
		/// Очищает продукцию, вскрытую для переливания
		/// </summary>
		/// <param name="storageDaysLimitOpenStrongAlcoholBottles">Срок хранения вскрытой продукции (дней)</param>
		/// <param name="now">Текущая дата-время</param>
		private void CleanOpenForBottling(int storageDaysLimitOpenStrongAlcoholBottles, DateTime now)
		{
			// A bottle qualifies when it has no available volume, or is inactive in both UTM and
			// Front, and it is old enough. Age is measured from LastOperationDate, or from
			// OpeningDate when there is no last operation. A bottle with neither date is kept.
			var openForBottlings = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts().Where(x =>
					(!x.ContainsAvailableVolume() ||
					 x.IsActiveInUtm == false && x.IsActiveInFront == false) &&
					(x.LastOperationDate != null &&
					 x.LastOperationDate.Value.AddDays(storageDaysLimitOpenStrongAlcoholBottles) <= now ||
					 x.LastOperationDate == null &&
					 (x.OpeningDate != null && x.OpeningDate.Value.AddDays(storageDaysLimitOpenStrongAlcoholBottles) <= now)))
				.ToList();

			if (openForBottlings.Any())
			{
				// SendExciseStatusDataToServer catches its own errors, so removal goes ahead even
				// when sending fails or FsrarId is empty.
				SendExciseStatusDataToServer(openForBottlings);
				openForBottlingDbOperations.Value.RemoveOpenForBottling(openForBottlings.Select(d => d.Id).ToList());
				log.Value.Info($"Open strong alcohol bottles in count [{openForBottlings.Count}] deleted.");
				openForBottlings.ForEach(i => log.Value.Info(
					$"-- bottle deleted: Id = [{i.Id}], ExciseStamp = [{i.ExciseStamp}], ProductId = [{i.ProductId}], Name = [{i.Name}], OpeningDate: [{i.OpeningDate}], LastOperationDate [{i.LastOperationDate}], IsActiveInUtm: [{i.IsActiveInUtm}], IsActiveInFront: [{i.IsActiveInFront}]."));
			}
			else
				log.Value.Info("Open strong alcohol bottles for deleting not found.");
		}

		/// <summary>
		/// Очищает продажи крепкого алкоголя
		/// </summary>
		/// <param name="storageDaysLimitOpenStrongAlcoholBottles">Срок хранения вскрытой продукции (дней)</param>
		/// <param name="now">Текущая дата-время</param>
		private void CleanOrderSaleData(int storageDaysLimitOpenStrongAlcoholBottles, DateTime now)
		{
			// Unsent rows are kept for a fixed 180 days, and sent rows for the strong-alcohol
			// limit. With a 30-day limit, a sent cheque 40 days old is removed, while an unsent
			// one of the same age stays until day 180. Rows without a cheque date are never
			// removed.
			var orderSaleData = orderSaleDataDbOperations.Value.GetAllOrderSaleData().Where(x =>
					x.ChequeDate != null &&
					(!x.IsSentToServer
						? x.ChequeDate.Value.AddDays(180) <= now
						: x.ChequeDate.Value.AddDays(storageDaysLimitOpenStrongAlcoholBottles) <= now))
				.ToList();

			if (orderSaleData.Any())
			{
				orderSaleDataDbOperations.Value.RemoveOrderSaleData(orderSaleData.Select(d => d.Id).ToList());
				log.Value.Info($"Order sale data in count [{orderSaleData.Count}] deleted.");
				orderSaleData.ForEach(i => log.Value.Info(
					$"-- data deleted: Id = [{i.Id}], OrderId = [{i.OrderId}], ExciseStamp = [{i.ExciseStamp}], ProductId = [{i.ProductId}], MenuItemId = [{i.MenuItemId}], ChequeDate = [{i.ChequeDate}]."));
			}
			else
				log.Value.Info("Order sale data for deleting not found.");
		}

		/// <summary>
		/// Queues a Discontinued status for each bottle's excise stamp, with the configured FsrarId
		/// and the current time, then marks those stamps as sent in local storage.
		/// </summary>
		private void SendExciseStatusDataToServer(IList<IOpenForBottlingEntityItem> openForBottlings)
		{
			try
			{
				var config = configService.Value.GetConfig();

				// Without FsrarId nothing is queued and the stamps are not marked as sent. A UI
				// error message is added, and the caller still deletes the bottles.
				if (string.IsNullOrEmpty(config.FsrarId))
				{
					log.Value.Info("FsrarId is not set in config, cannot send excise stamps status data to server.");
					PluginContext.Operations.AddErrorMessage(AlcoholMarkingPlugin.Localization.UIResources.ErrorInExecutingStrongAlcoholOperation,
						AlcoholMarkingPlugin.Localization.UIResources.CouldNotSendExciseStatusDataCauseEmptyFSRAR);
					return;
				}

				var exciseStampStatus = Brarovo.Front.Api.Data.Egais.ExciseStatus.Discontinued;

				log.Value.Info($"Sending to server excise stamps status {exciseStampStatus} data");
				// This only places the statuses in a queue; the following log line reports the
				// enqueue, not a server reply.
				PluginContext.Operations.AddEgaisMarkStatusIntoQueue(
					openForBottlings.Select(x => (x.ExciseStamp, config.FsrarId, exciseStampStatus, DateTime.Now)).ToList());
				log.Value.Info("Successfully sent to server excise stamps status data");

				// Stamps are marked as sent only if queuing did not throw.
				openForBottlingDbOperations.Value.UpdateExciseStampsIsSentToServer(
					openForBottlings.Select(x => x.ExciseStamp).ToList(), true);

				log.Value.Info("Successfully updated local db");
			}
			catch (Exception ex)
			{
				// Errors are logged and shown to the user but not rethrown, so the calling cleaner
				// continues.
				log.Value.Error($"Error while SendExciseStatusDataToServer.", ex);
				PluginContext.Operations.AddErrorMessage(AlcoholMarkingPlugin.Localization.UIResources.ErrorInExecutingStrongAlcoholOperation,
					AlcoholMarkingPlugin.Localization.UIResources.CouldNotSendExciseStatusData);
			}
		}

		public void Dispose()
		{
			// Disposing stops future ticks. A pass already running is not waited for.
			deletingEntitiesTimer?.Dispose();
		}
	}
}
