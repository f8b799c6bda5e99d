/*
 * Deletes old successful ChestnyZnak document records on a timer that fires at creation and then
 * every hour. Each pass reads the storage-day limit from config and selects documents in state
 * Success whose request time lies at least that many days back. It then removes those documents by
 * id through the keg data operations. The log, data and config services are resolved lazily from
 * the container on first use.
 */
using System;
using System.Threading;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Managers
{
	public class CleanDocumentsManager : IDisposable
	{
		private readonly Timer deletingDocumentTimer;
		private const int PeriodDocumentDeletingCheckHours = 1;
		private readonly object deletingLock = new object();

		private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
		private readonly Lazy<IKegTapAndAmountDbOperations> kegDataContext = new Lazy<IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());
		private readonly Lazy<IConfigService> configService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());

		public CleanDocumentsManager()
		{
			// A due time of 0 starts the first pass at once on a thread-pool thread, so the
			// container must already resolve these services.
			deletingDocumentTimer = new Timer(_ => StartDeletingDocuments(),
											  null,
											  0,
											  (int)TimeSpan.FromHours(PeriodDocumentDeletingCheckHours).TotalMilliseconds);
		}

		private void StartDeletingDocuments()
		{
			// Serializes passes so that a slow run cannot overlap the next tick.
			lock (deletingLock)
			{
				try
				{
					log.Value.Info("Start delete documents.");
					// With a limit of 30, a document requested at noon on day 1 qualifies from
					// noon on day 31; documents without a request time are never deleted.
					int documentStorageDaysLimit = configService.Value.GetConfig().StorageDaysLimit;
					var documentsToDelete = kegDataContext.Value.GetAllDocuments()
																.Where(d => d.ChestnyZnakState == ChestnyZnakDocumentInfoState.Success)
																.Where(d => d.RequestDateTime.HasValue)
																.Where(d => d.RequestDateTime.Value.AddDays(documentStorageDaysLimit) <= DateTime.Now)
																.ToList();

					if(!documentsToDelete.Any())
					{
						log.Value.Info("Documents for deleting not found.");
						return;
					}

					kegDataContext.Value.RemoveDocuments(documentsToDelete.Select(d => d.Id).ToList());
					log.Value.Info($"Documents in count [{documentsToDelete.Count}] deleted.");
				}
				catch(Exception ex)
				{
					log.Value.Error("Error while deleting documents!", ex);
				}
			}
		}

		public void Dispose()
		{
			deletingDocumentTimer?.Dispose();
		}
	}
}
