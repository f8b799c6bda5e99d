/*
 * Runs an hourly cleanup that deletes stale records from the keg store and the common-mark store.
 * The constructor starts a thread-pool timer that fires at once and then every hour. Each run
 * takes a lock, reads the storage-day limit from config, and then works through four stages in
 * order: keg documents and their base-document chains, completed sales on old identity-check
 * documents, old identity-check documents no sale references, and old withdrawal documents. An
 * exception is logged and ends that run. Dispose stops the timer.
 */
#region using directives

using System;
using System.Linq;
using System.Threading;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

#endregion

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Managers
{
    /// <summary>
    /// Менеджер очистки документов
    /// </summary>
    public class CleanDocumentsAndCommonMarkSalesManager : IDisposable
    {
        #region Fields

        /// <summary>
        /// The constructor turns this into milliseconds for the timer period: 1 hour is 3,600,000
        /// ms.
        /// </summary>
        private const int PeriodDocumentDeletingCheckHours = 1;

        /// <summary>
        /// Kept in a field so the timer stays reachable for as long as the manager lives, and so
        /// Dispose can stop it.
        /// </summary>
        private readonly Timer deletingDocumentTimer;

        /// <summary>
        /// Timer callbacks run on pool threads. If a run takes longer than the period, the next
        /// callback waits here, so two runs never interleave their reads and deletes.
        /// </summary>
        private readonly object deletingLock = new object();

        /// <summary>
        /// These services are resolved from the container on first use inside a run, not when the
        /// object is built.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log =
            new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

        private readonly Lazy<IKegTapAndAmountDbOperations> kegDataContext =
            new Lazy<IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());

        private readonly Lazy<ICommonMarkDbOperations> commonMarkDataContext =
            new Lazy<ICommonMarkDbOperations>(() => ContainerService.Instance.Resolve<ICommonMarkDbOperations>());

        private readonly Lazy<IConfigService> configService =
            new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());

#endregion

        public CleanDocumentsAndCommonMarkSalesManager()
        {
            // A due time of 0 starts the first run right away on a pool thread. The state argument
            // is null and is not used.
            deletingDocumentTimer = new Timer(_ =>
            {
                StartDeletingDocuments();
            }, null, 0, (long)TimeSpan.FromHours(PeriodDocumentDeletingCheckHours).TotalMilliseconds);
        }
        
        private void StartDeletingDocuments()
        {
            lock (deletingLock)
            {
                try
                {
                    log.Value.Info("Start delete documents.");
                    
                    // A record qualifies when RequestDateTime plus this many days is at or before
                    // local now. For example, with a limit of 30, a request made on the 1st at
                    // 10:00 qualifies from the 31st at 10:00.
                    var storageDaysLimit = configService.Value.GetConfig().StorageDaysLimit;

                    var allDocuments = kegDataContext.Value.GetAllDocuments();

                    #region Old keg documents

                    // A document needs the IdFormatIncorrectOrNotFound state and a request time. A
                    // null RequestDateTime never qualifies.
                    var kegDocumentsForRemove = allDocuments
                        .Where(d => d.ChestnyZnakState == ChestnyZnakDocumentInfoState.IdFormatIncorrectOrNotFound &&
                                    d.RequestDateTime.HasValue &&
                                    d.RequestDateTime.Value.AddDays(storageDaysLimit) <= DateTime.Now)
                        .ToList();

                    // ToDictionary throws on a duplicate Id. The catch below would then end the
                    // whole run before anything is deleted.
                    var allDocumentsDictionary = allDocuments.ToDictionary(d => d.Id, d => d);

                    // The loop iterates over a copy because it appends to kegDocumentsForRemove.
                    // Base documents added this way are removed whatever their own state or age.
                    foreach (var doc in kegDocumentsForRemove.ToList())
                    {
                        var baseDocId = doc.BaseDocumentId;

                        // The loop follows the chain upward. For example, C with base B, and B
                        // with base A, adds B and then A. It stops when a BaseDocumentId is null
                        // or the id is not among the loaded documents.
                        while (baseDocId.HasValue)
                        {
                            if (allDocumentsDictionary.TryGetValue(baseDocId.Value, out var inner))
                            {
                                kegDocumentsForRemove.Add(inner);
                                baseDocId = inner.BaseDocumentId;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    if (kegDocumentsForRemove.Any())
                    {
                        kegDataContext.Value.RemoveDocuments(kegDocumentsForRemove.Select(d => d.Id).ToList());

                        log.Value.Info($"Documents keg connection in count [{kegDocumentsForRemove.Count}] deleted.");
                    }
                    else
                    {
                        log.Value.Info("Documents keg connection for deleting not found.");
                    }

                    #endregion

                    #region Old OUZ documents sales

                    // Only identity-check documents in the IdFormatIncorrectOrNotFound state are
                    // looked at in this stage.
                    var allOsuDocuments =
                        commonMarkDataContext.Value.GetAllOsuDocuments().Where(x => x.State == ChestnyZnakDocumentInfoState.IdFormatIncorrectOrNotFound).ToList();
                    var sales = new System.Collections.Generic.List<ICommonMarkSaleEntityItem>();
                    // Only SaleDone sales that carry a DocumentId are considered. SingleOrDefault
                    // throws if two loaded documents share that id.
                    foreach (var sale in commonMarkDataContext.Value.GetCommonMarkSales().Where(s => s.State == ChestnyZnakSaleInfoState.SaleDone && s.DocumentId.HasValue))
                    {
                        var doc = allOsuDocuments.SingleOrDefault(d => d.Id == sale.DocumentId);

                        // Only the sale is deleted here. Because sales are read again afterwards,
                        // the next stage can delete the now unreferenced document in the same run.
                        if (doc != null && doc.RequestDateTime != null && doc.RequestDateTime.Value.AddDays(storageDaysLimit) <= DateTime.Now)
                            sales.Add(sale);
                    }

                    if (sales.Any())
                    {
                        commonMarkDataContext.Value.RemoveCommonMarkSales(sales.Select(d => d.Id).ToList());

                        log.Value.Info($"Common mark sales in count [{sales.Count}] deleted.");
                    }
                    else
                    {
                        log.Value.Info("Sales for deleting not found.");
                    }

                    #endregion

                    #region Old OUZ documents without sales

                    // Sales in every state are read here, so an old identity-check document
                    // stays while any sale still points at it.
                    var commonMarkSales = commonMarkDataContext.Value.GetCommonMarkSales().ToList();
                    // A document is deleted if it is in any of the three failure states, no sale
                    // of any state references it, and it has passed the storage limit.
                    var osuDocumentsWithoutSales =
                        commonMarkDataContext.Value.GetAllOsuDocuments().Where(d => (d.State == ChestnyZnakDocumentInfoState.IdFormatIncorrectOrNotFound ||
                                                                                     d.State == ChestnyZnakDocumentInfoState.NameAnddOrPassportNumberIncorrect ||
                                                                                     d.State == ChestnyZnakDocumentInfoState.Expired) &&
                                                                                    commonMarkSales.All(s => s.DocumentId != d.Id) &&
                                                                                    d.RequestDateTime != null && d.RequestDateTime.Value.AddDays(storageDaysLimit) <= DateTime.Now)
                            .ToList();

                    if (osuDocumentsWithoutSales.Any())
                    {
                        commonMarkDataContext.Value.RemoveOsuDocuments(osuDocumentsWithoutSales.Select(d => d.Id).ToList());

                        log.Value.Info($"Osu documents in count [{osuDocumentsWithoutSales.Count}] deleted.");
                    }
                    else
                    {
                        log.Value.Info("Osu documents for deleting not found.");
                    }

                    #endregion

                    #region Old withdrawal documents

                    // Withdrawal documents are aged out on their own, without checking sales or
                    // keg documents.
                    var withdrawalDocumentsForRemove = commonMarkDataContext.Value.GetAllWithdrawalDocuments().Where(d =>
                        d.State == ChestnyZnakDocumentInfoState.IdFormatIncorrectOrNotFound &&
                        d.RequestDateTime != null && d.RequestDateTime.Value.AddDays(storageDaysLimit) <= DateTime.Now)
                        .ToList();

                    if (withdrawalDocumentsForRemove.Any())
                    {
                        commonMarkDataContext.Value.RemoveWithdrawalDocuments(withdrawalDocumentsForRemove.Select(d => d.Id).ToList());

                        log.Value.Info($"Withdrawal documents in count [{withdrawalDocumentsForRemove.Count}] deleted.");
                    }
                    else
                    {
                        log.Value.Info("Withdrawal documents for deleting not found.");
                    }

                    #endregion
                }
                catch (Exception ex)
                {
                    // Deletions made before the failure stay in place. The stages after it wait
                    // for the next timer tick.
                    log.Value.Error("Error while deleting documents!", ex);
                }
            }
        }

        public void Dispose()
        {
            // Disposing the timer stops future ticks but does not wait for a run that is already
            // in progress.
            deletingDocumentTimer?.Dispose();
        }
    }
}
