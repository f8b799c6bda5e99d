/*
 * Sends locally stored documents to Chestny znak and polls their check status until each is
 * accepted or rejected: keg connection documents, withdrawal documents and OSU documents built
 * from cheque sales. Unless the test constructor turns it off, a background loop runs
 * ProcessDocuments once per configured period. The public entry points run the same per-document
 * methods on a thread-pool task and block until they finish. Every pass and manual call holds one
 * single-slot semaphore, so two of them never work on the documents at once. Two AsyncLocal values
 * tell the shared methods whether to suppress repeated log lines (background) or to collect
 * processed, failed and pending ids for a summary (manual). Per-type error text kept in
 * commonErrorsDict is what GetCommonError returns.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak
{
    /// <summary>
    /// Owns the background sender task, its cancellation source and the processing semaphore.
    /// Dispose cancels the sender and waits for it before it releases the semaphore.
    /// </summary>
    public class ChestnyZnakExchangeManager : IDisposable, IChestnyZnakExchangeManager, IOsuDocumentsSender
    {
        // Max time Dispose waits for running background work. Not readonly so that tests can change it.
        internal TimeSpan DisposeWaitTimeout { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Gives access to the log, the config service, the database operations and the barcode
        /// helper through Value accessors. Config is read again at the start of each pass and in
        /// several helpers, so a changed setting takes effect on the next call.
        /// </summary>
        private readonly IChestnyZnakExchangeManagerDependencies deps;
        /// <summary>
        /// Read through DocumentService on every use, so each request asks the factory for the
        /// service it currently provides.
        /// </summary>
        private readonly IServiceFactory serviceFactory;
        /// <summary>
        /// Either the SenderTask loop or an already completed task when the background sender is
        /// off, so Dispose can always wait on it.
        /// </summary>
        private readonly Task sendingDocumentTask;
        /// <summary>
        /// Cancelled only by Dispose. The sender loop, the period delay and the per-document loops
        /// check it, so a stop takes effect between documents rather than in the middle of a
        /// request.
        /// </summary>
        private readonly CancellationTokenSource cts;
        /// <summary>
        /// Initial and maximum count of 1 makes it an async lock: CurrentCount is 0 exactly while
        /// some pass or manual operation holds it. Every entry point waits on it, except
        /// DeleteSelectedDocument, which refuses when it is taken.
        /// </summary>
        private readonly SemaphoreSlim semaphoreProcessDocuments = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Latest task started by SenderTask. It is volatile because Dispose reads it on another
        /// thread to wait for a pass that may still be running.
        /// </summary>
        private volatile Task lastBackgroundProcessing;

        // Set while processing a background (scheduled) exchange, to identify background
        // invocations from manual synchronizations (UI "Send now", selected osu/keg documents).
        private readonly AsyncLocal<bool> isBackgroundExchange = new AsyncLocal<bool>();

        // Set while processing a manual synchronization, to collect the processing result (which
        // of the processed documents have failed or are still pending) for the UI feedback.
        private readonly AsyncLocal<ManualSendingResult> manualSendingResult = new AsyncLocal<ManualSendingResult>();

        // Last logged state of each document that is processed in the background exchange. A document
        // that is still waiting for something (created, but not checked in Chestny znak yet; keg withdrawal
        // documents that are waiting for a keg document to be checked) or otherwise cannot be processed
        // (requests time out, Chestny znak returns errors) causes the same messages to appear in the log
        // every exchange period. To keep the log file readable, these lines are logged only when the
        // document state changes; the state is removed when the document is sent or checked successfully.
        private readonly ConcurrentDictionary<Guid, string> lastLoggedDocumentStates = new ConcurrentDictionary<Guid, string>();

        // Last logged value of the Chestny znak exchange period, to log the period once and log the
        // reason only when it changes
        private int? lastExchangePeriodMinutes;
        // Last logged problem with reading the exchange period
        private string lastExchangePeriodReadError;

        /// <summary>
        /// Set by a SignerException while a document is being created. The keg and withdrawal loops
        /// check it before each document and return at once, so one signing failure does not repeat
        /// for every remaining document of that kind. Each loop clears it at its start and when it
        /// stops.
        /// </summary>
        private bool stopDocumentProcessing;
        /// <summary>
        /// Holds one entry per key, created in the constructor. The value is null until the first
        /// write, an empty string after success or after an error that was written to the document
        /// itself, and UI text or an exception message for errors that block a whole kind of
        /// document.
        /// </summary>
        private Dictionary<DocumentType, string> commonErrorsDict;

        // Last logged background exchange failure, to log it once until it changes
        private string lastProcessDocumentsFailure;

        /// <summary>
        /// Does nothing outside a manual synchronization, because manualSendingResult.Value is null
        /// there. TryAdd keeps the first entry, so calling it again for the same id changes
        /// nothing.
        /// </summary>
        private void MarkDocumentProcessed(Guid documentId)
        {
            manualSendingResult.Value?.Processed.TryAdd(documentId, true);
        }

        /// <summary>
        /// Records the document in both Processed and Failed, so the processed count in the manual
        /// summary includes failures.
        /// </summary>
        private void MarkDocumentFailed(Guid documentId)
        {
            // Null in the background exchange and in calls that do not set a result, such as
            // CreateOsuDocuments or CheckOsuDocumentsState.
            var result = manualSendingResult.Value;
            if (result == null)
            {
                return;
            }

            result.Processed.TryAdd(documentId, true);
            result.Failed.TryAdd(documentId, true);
        }

        /// <summary>
        /// Marks a document that was handled but is not finished: created and not checked yet,
        /// still not checked in Chestny znak, or waiting for its keg document. It also counts as
        /// processed.
        /// </summary>
        private void MarkDocumentPending(Guid documentId)
        {
            // Same null rule as in MarkDocumentFailed: nothing is recorded outside a manual
            // synchronization.
            var result = manualSendingResult.Value;
            if (result == null)
            {
                return;
            }

            result.Processed.TryAdd(documentId, true);
            result.Pending.TryAdd(documentId, true);
        }

        /// <summary>
        /// Concurrent dictionaries used as sets of ids. Only the keys matter, and the bool value is
        /// always true.
        /// </summary>
        private sealed class ManualSendingResult
        {
            // Each document is recorded at most once per manual synchronization, even if it is
            // processed more than once (for example, withdrawal keg document first tries to check
            // its keg document and then checks itself)
            public readonly ConcurrentDictionary<Guid, bool> Processed = new ConcurrentDictionary<Guid, bool>();
            public readonly ConcurrentDictionary<Guid, bool> Failed = new ConcurrentDictionary<Guid, bool>();
            public readonly ConcurrentDictionary<Guid, bool> Pending = new ConcurrentDictionary<Guid, bool>();
        }

        /// <summary>
        /// Production constructor: always starts the background sender.
        /// </summary>
        public ChestnyZnakExchangeManager(IChestnyZnakExchangeManagerDependencies deps, IServiceFactory serviceFactory)
            : this(deps, serviceFactory, true)
        {
        }

        // Test constructor: optionally does not start the background sender, so that documents
        // can be processed explicitly: ProcessDocuments, CreateOsuDocuments, CheckOsuDocumentsState
        internal ChestnyZnakExchangeManager(IChestnyZnakExchangeManagerDependencies deps, IServiceFactory serviceFactory, bool startBackgroundSender)
        {
            // All three keys must exist before any pass runs, because the processing methods
            // assign through the indexer and GetCommonError reads through it. Any other
            // DocumentType makes GetCommonError throw KeyNotFoundException.
            this.deps = deps;
            this.serviceFactory = serviceFactory;
            commonErrorsDict = new Dictionary<DocumentType, string>
                {
                    {DocumentType.ConnectTap, null},
                    {DocumentType.OsuDocument, null},
                    {DocumentType.Withdrawal, null}
                };

            // Created before Task.Run starts SenderTask, because SenderTask reads the cts field on
            // its first iteration.
            cts = new CancellationTokenSource();
            var token = cts.Token;
            // When the sender is off, nothing runs on its own, and callers drive ProcessDocuments,
            // CreateOsuDocumentsInternalAsync and the check methods directly.
            sendingDocumentTask = startBackgroundSender
                ? Task.Run(SenderTask, token)
                : Task.CompletedTask;
        }

        /// <summary>
        /// Looked up through the factory on every access and not cached.
        /// </summary>
        private IDocumentService DocumentService => serviceFactory.DocumentService;

        /// <summary>
        /// A momentary snapshot. Another pass may take or release the semaphore right after it is
        /// read, so it is good only for logging and UI hints.
        /// </summary>
        public bool IsDocumentsProcessingInProgress => semaphoreProcessDocuments.CurrentCount == 0;

        /// <summary>
        /// Each iteration waits for the previous pass and then starts a new one without awaiting
        /// it, and then waits one period. The period therefore runs from the start of a pass.
        /// Example: with a 10 minute period and a pass that takes 12 minutes, the next pass starts
        /// at about 12 minutes, when the previous one ends.
        /// </summary>
        private async Task SenderTask()
        {
            // Holds the pass started in the previous iteration. It is null only before the first
            // pass.
            Task startSendingDocumentsTask = null;
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    // ReSharper disable once MethodSupportsCancellation
                    if (startSendingDocumentsTask != null && !startSendingDocumentsTask.IsCompleted)
                        await startSendingDocumentsTask.ContinueWith(_ => { }, TaskScheduler.Default);

                    // Checked again after the wait, because Dispose may have cancelled while the
                    // previous pass was still running.
                    if (cts.IsCancellationRequested)
                        break;

                    // ReSharper disable once RedundantAssignment
                    lastBackgroundProcessing = startSendingDocumentsTask = ProcessDocumentsInBackground();
                    // Log the failures of the background exchange without modifying the task itself:
                    // the task is later awaited, and the exceptions must stay observed there
                    startSendingDocumentsTask.ContinueWith(LogProcessDocumentsFailure,
                        CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
                    // The period is read again on every iteration. Cancelling cts ends this delay
                    // with OperationCanceledException, which the filtered catch below turns into a
                    // log line, and then the while condition ends the loop.
                    await Task.Delay(TimeSpan.FromMinutes(GetExchangePeriodMinutes()), cts.Token);
                }
                catch (OperationCanceledException) when (cts.IsCancellationRequested)
                {
                    // Reached only when cts has been cancelled. Cancellations from other sources
                    // fall through to the general catch.
                    deps.Log.Value.Info("sendingDocumentTask cancelled: the plugin is stopping.");
                }
                catch (Exception ex)
                {
                    // Any other failure of the loop itself is logged, and the loop waits one
                    // period before it tries again so that it does not spin.
                    deps.Log.Value.Error("Exception occurred in SenderTask", ex);

                    // DelayAfterErrorAsync swallows the cancellation from Dispose, so the while
                    // condition ends the loop.
                    await DelayAfterErrorAsync(TimeSpan.FromMinutes(GetExchangePeriodMinutes()));
                }
            }
        }

        /// <summary>
        /// Logs the outcome of a background pass at most once until it changes.
        /// lastProcessDocumentsFailure holds the last fault message, the marker "cancelled", or
        /// null once a pass has run to completion. Example: two passes that fail with the same
        /// message give one error line, and the next successful pass gives one "restored" line.
        /// Nothing is logged once Dispose has cancelled.
        /// </summary>
        internal void LogProcessDocumentsFailure(Task processDocumentsTask)
        {
            if (cts.IsCancellationRequested)
                return;

            if (processDocumentsTask.IsFaulted) // Unhandled exceptions inside the task
            {
                // GetBaseException gives the innermost exception of the AggregateException. The
                // fallback covers a missing Exception, so a message can always be compared.
                var e = processDocumentsTask.Exception?.GetBaseException() ?? new Exception("Unknown error.");
                // Only the message is compared. The same message from another exception type is
                // treated as the same failure.
                if (e.Message == lastProcessDocumentsFailure)
                    return;

                lastProcessDocumentsFailure = e.Message;
                deps.Log.Value.Error(
                    "Exception occurred while processing Chestny znak documents. " +
                    "The same error is not repeated in the log until it changes.", e);
                return;
            }

            // A pass can end cancelled without cts, for example when a request task is cancelled
            // by its own timeout. The warning says the pass will be tried again.
            if (processDocumentsTask.IsCanceled) // ReceiveTimeout of requests, without own cancellation
            {
                if (lastProcessDocumentsFailure == "cancelled")
                    return;

                lastProcessDocumentsFailure = "cancelled";
                deps.Log.Value.Warn("Processing of Chestny znak documents was cancelled (request timeout?). " +
                                    "It will be repeated in the next exchange.");
                return;
            }

            // Only a pass that ran to completion after a logged failure resets the marker and logs
            // the recovery.
            if (processDocumentsTask.Status == TaskStatus.RanToCompletion && lastProcessDocumentsFailure != null)
            {
                lastProcessDocumentsFailure = null;
                deps.Log.Value.Info("Processing of Chestny znak documents restored after error.");
            }
        }

        /// <summary>
        /// The flag is set inside an async method. AsyncLocal changes made there flow into
        /// everything this pass awaits but are not seen by SenderTask, so only this pass counts as
        /// a background exchange. manualSendingResult is not set, so background passes do not
        /// collect results.
        /// </summary>
        internal async Task ProcessDocumentsInBackground()
        {
            isBackgroundExchange.Value = true;
            await ProcessDocuments();
        }

        // In background exchanges, logs the document state only when it changed since the last logged state
        internal bool IsRepeatedDocumentState(Guid documentId, string state)
        {
            // Reports a repeat only in a background exchange, and only when the stored state
            // equals the new one. Otherwise it stores the new state and returns false. Manual runs
            // always log but still store the state. Example: a background pass logs "status: X"
            // once, and the next pass with "status: X" stays quiet. A manual run logs it again,
            // and the background pass after it stays quiet.
            if (isBackgroundExchange.Value && lastLoggedDocumentStates.TryGetValue(documentId, out var lastLoggedState) && lastLoggedState == state)
                return true;

            // An indexer write, so a changed state replaces the old one and the next identical
            // state is treated as a repeat.
            lastLoggedDocumentStates[documentId] = state;
            return false;
        }

        /// <summary>
        /// True only in a background exchange for a document that already has a stored state. It is
        /// used to skip the "Start ..." lines for documents that are stuck.
        /// </summary>
        private bool IsDocumentStateLogged(Guid documentId)
        {
            return isBackgroundExchange.Value && lastLoggedDocumentStates.ContainsKey(documentId);
        }

        /// <summary>
        /// Called after a document is created, checked or finally failed, or after it is deleted,
        /// so that any later problem with that id is logged again in full.
        /// </summary>
        private void ResetDocumentState(Guid documentId)
        {
            lastLoggedDocumentStates.TryRemove(documentId, out _);
        }

        /// <summary>
        /// Uses the exception type and message as the state key, so a failure of the same type with
        /// the same message counts as a repeat.
        /// </summary>
        private static string GetErrorState(Exception e) => $"{e.GetType().FullName}: {e.Message}";

        /// <summary>
        /// Reads the period from config on every call. It logs the first value and each change.
        /// When reading fails, it falls back to the last good value. Example: first read 5 gives "5
        /// minutes". A later read that throws returns 5 and warns once for each distinct message.
        /// The next successful read logs that the config is read again.
        /// </summary>
        internal int GetExchangePeriodMinutes()
        {
            try
            {
                var minutes = deps.ConfigService.Value.GetConfig().GetPeriodMinutesChestnyZnakDataExchange();
                if (lastExchangePeriodMinutes == null)
                    deps.Log.Value.Info($"Chestny znak exchange period: [{minutes}] minutes.");
                else if (minutes != lastExchangePeriodMinutes)
                    deps.Log.Value.Info($"Chestny znak exchange period changed from [{lastExchangePeriodMinutes}] to [{minutes}] minutes.");
                lastExchangePeriodMinutes = minutes;

                if (lastExchangePeriodReadError != null)
                {
                    lastExchangePeriodReadError = null;
                    deps.Log.Value.Info("Config for Chestny znak exchange period is read again.");
                }

                // Returns the stored value, which was just set to the value read from config.
                return lastExchangePeriodMinutes.Value;
            }
            catch (Exception e)
            {
                // Falls back to 10 only when no value has ever been read. Otherwise the last value
                // read is kept.
                var fallbackMinutes = lastExchangePeriodMinutes ?? 10; // 10 minutes by default in settings
                // Warns only when the error message differs from the last logged one, which keeps
                // a failing config from filling the log every period.
                if (e.Message != lastExchangePeriodReadError)
                {
                    lastExchangePeriodReadError = e.Message;
                    deps.Log.Value.Warn($"Could not read config for Chestny znak exchange period, " +
                                    $"using [{fallbackMinutes}] minutes (the same error is not repeated in the log): {e.Message}");
                }
                return fallbackMinutes;
            }
        }

        /// <summary>
        /// Waits after a loop error but stops early on Dispose. The cancellation is swallowed so
        /// that the catch block in SenderTask cannot throw.
        /// </summary>
        private async Task DelayAfterErrorAsync(TimeSpan delay)
        {
            try
            {
                await Task.Delay(delay, cts.Token);
            }
            catch (OperationCanceledException)
            {
                // The plugin is stopping
            }
        }

        /// <summary>
        /// Runs one full pass in a fixed order: keg documents, then withdrawal documents, then the
        /// check of OSU documents. The withdrawal step reads the keg documents only after the keg
        /// step has run. A null or empty id list selects every pending document. A non-empty list
        /// limits each step to those ids.
        /// </summary>
        private async Task ProcessDocuments(IReadOnlyCollection<Guid> documentsIdsForProcessing = null)
        {
            // Waited on without a cancellation token, so a pass queued behind another one always
            // runs once it gets the semaphore.
            await semaphoreProcessDocuments.WaitAsync();
            try
            {
                var config = deps.ConfigService.Value.GetConfig();
                // The common-mark identity and certificate come from the beer settings when
                // IsUseBeerSettingsInCommonMark is set, and from their own settings otherwise. Keg
                // documents always use the beer settings.
                var innCommonMark = config.IsUseBeerSettingsInCommonMark ? config.Inn : config.InnCommonMark;
                var certificateCommonMark = config.IsUseBeerSettingsInCommonMark ? config.Certificate : config.CertificateCommonMark;

                // Collects the ids selected in this pass for all three document kinds. The pruning
                // at the end uses it.
                var processingDocumentIds = new HashSet<Guid>();

                await CreateAndCheckBeerDocuments(documentsIdsForProcessing, config.Inn, config.Kpp, config.FiasId, config.Certificate, config.IsUseKegExpirationToChestnyZnak, processingDocumentIds);

                await CreateAndCheckWithdrawalDocuments(documentsIdsForProcessing, innCommonMark, certificateCommonMark, config.Inn, config.Certificate, processingDocumentIds);

                // Only OSU documents in CheckState are handled here. OSU documents are created
                // only by CreateOsuDocuments, not by this pass.
                var allOsuDocuments =
                    deps.CommonMarkDbOperations.Value.GetAllOsuDocuments().Where(x => x.State == ChestnyZnakDocumentInfoState.CheckState).ToList();

                var osuDocuments = documentsIdsForProcessing == null || !documentsIdsForProcessing.Any()
                    ? allOsuDocuments.ToList()
                    : allOsuDocuments.Where(d => documentsIdsForProcessing.Contains(d.Id)).ToList();

                // Added before the check, so a document stays in the set even if its check fails.
                processingDocumentIds.UnionWith(osuDocuments.Select(d => d.Id));

                // Skips the check call when nothing is selected, because
                // CheckOsuDocumentsStateAsync would read every document again if it were given
                // null.
                if (osuDocuments.Any())
                {
                    await CheckOsuDocumentsStateAsync(osuDocuments);
                }

                // Pruning runs only for a full background pass. A filtered or manual pass sees
                // only part of the documents and would drop the stored states of the others.
                if (isBackgroundExchange.Value && (documentsIdsForProcessing == null || !documentsIdsForProcessing.Any()))
                {
                    // Drops the log states of documents that are no longer in a create or check
                    // state, so the map does not keep ids that will never be processed again.
                    RemoveStatesOfNotProcessingDocuments(processingDocumentIds);
                }
            }
            finally
            {
                // Released in finally, so a failed pass never leaves the semaphore taken.
                semaphoreProcessDocuments.Release();
            }
        }

        private void RemoveStatesOfNotProcessingDocuments(ISet<Guid> processingDocumentIds)
        {
            // ConcurrentDictionary.Keys returns a copy, so removing entries while looping over it
            // is allowed.
            foreach (var documentId in lastLoggedDocumentStates.Keys)
            {
                if (processingDocumentIds.Contains(documentId))
                    continue;

                lastLoggedDocumentStates.TryRemove(documentId, out _);
            }
        }

        /// <summary>
        /// Returns a list copy of the ids, so later changes to the map do not affect the caller.
        /// </summary>
        internal IReadOnlyCollection<Guid> LoggedDocumentStateIds =>
            lastLoggedDocumentStates.Keys.ToList();

        private async Task CreateAndCheckBeerDocuments(IReadOnlyCollection<Guid> documentsIdsForProcessing, string inn, string kpp, string fiasId, CertificateConfigModel certificate, bool isUseKegExpirationToChestnyZnak, ISet<Guid> processingDocumentIds)
        {
            // Only keg documents waiting to be created or to be checked are selected. The query
            // runs when ToList is called below.
            var allDocumentsForCreateCheckAndCancel = deps.KegTapAndAmountDbOperations.Value.GetAllDocuments()
                .Where(x => x.ChestnyZnakState == ChestnyZnakDocumentInfoState.CreateState || x.ChestnyZnakState == ChestnyZnakDocumentInfoState.CheckState);

            // An empty id list means all documents, the same rule as in ProcessDocuments.
            var documentsForCreateAndCheck = documentsIdsForProcessing == null || !documentsIdsForProcessing.Any()
                ? allDocumentsForCreateCheckAndCancel.ToList()
                : allDocumentsForCreateCheckAndCancel.Where(d => documentsIdsForProcessing.Contains(d.Id)).ToList();

            processingDocumentIds.UnionWith(documentsForCreateAndCheck.Select(d => d.Id));

            // Clears any stop left from an earlier pass before the first keg document.
            stopDocumentProcessing = false;

            foreach (var document in documentsForCreateAndCheck)
            {
                // A signing failure stops the rest of the keg documents of this pass, and clears
                // the flag so that the withdrawal step starts normally.
                if (cts.IsCancellationRequested || stopDocumentProcessing)
                {
                    stopDocumentProcessing = false;
                    return;
                }

                // The filter above admits only these two states, so no other case is needed.
                switch (document.ChestnyZnakState)
                {
                    case ChestnyZnakDocumentInfoState.CreateState:
                        await CreateKegFillingEquipmentDocument(document, inn, kpp, fiasId, certificate, isUseKegExpirationToChestnyZnak);
                        break;

                    case ChestnyZnakDocumentInfoState.CheckState:
                        await CheckKegFillingDocumentState(document);
                        break;
                }
            }
        }

        /// <summary>
        /// Creates or checks withdrawal documents. Beer documents use the beer identity and
        /// certificate, and all other product groups use the common-mark ones. A beer withdrawal
        /// linked to a keg document waits for that keg document to be accepted.
        /// </summary>
        private async Task CreateAndCheckWithdrawalDocuments(IReadOnlyCollection<Guid> documentsIdsForProcessing, string innCommonMark, CertificateConfigModel certificateCommonMark, string innBeer, CertificateConfigModel certificateBeer, ISet<Guid> processingDocumentIds)
        {
            // Needed for the beer Kpp and FiasId, which are not passed in as parameters.
            var config = deps.ConfigService.Value.GetConfig();

            var allDocumentsForCreateAndCheck = deps.CommonMarkDbOperations.Value.GetAllWithdrawalDocuments()
                .Where(x => x.State == ChestnyZnakDocumentInfoState.CreateState || x.State == ChestnyZnakDocumentInfoState.CheckState);

            var documentsForCreateAndCheck = documentsIdsForProcessing == null || !documentsIdsForProcessing.Any()
                ? allDocumentsForCreateAndCheck.ToList()
                : allDocumentsForCreateAndCheck.Where(d => documentsIdsForProcessing.Contains(d.Id)).ToList();

            // Recorded before the loop, so documents skipped after a stop still count as being
            // processed in this pass.
            processingDocumentIds.UnionWith(documentsForCreateAndCheck.Select(d => d.Id));

            // Includes keg documents in every state, because the state of the linked keg document
            // decides what happens to the withdrawal. Ids must be unique, because ToDictionary
            // throws on a duplicate key.
            var kegFillingDocuments = deps.KegTapAndAmountDbOperations.Value.GetAllDocuments().ToDictionary(d => d.Id);

            // Cleared again, because a keg document that failed last in the previous step leaves
            // the flag set.
            stopDocumentProcessing = false;

            foreach (var document in documentsForCreateAndCheck)
            {
                // Same stop rule as for keg documents: one signing failure ends the withdrawal
                // step of this pass.
                if (cts.IsCancellationRequested || stopDocumentProcessing)
                {
                    stopDocumentProcessing = false;
                    return;
                }

                switch (document.State)
                {
                    case ChestnyZnakDocumentInfoState.CreateState:
                        // Three cases: a beer document linked to a keg document depends on that
                        // document; a beer document without a link is sent at once with the beer
                        // Kpp and FiasId; any other product group is sent with the common-mark
                        // identity and neither Kpp nor FiasId.
                        if (document.ProductGroup == ProductGroup.Beer)
                        {
                            if (document.ConnectToTapDocumentId.HasValue)
                            {
                                // A link to a keg document that no longer exists cancels the
                                // withdrawal, because it can never be sent.
                                if (kegFillingDocuments.ContainsKey(document.ConnectToTapDocumentId.Value))
                                {
                                    await CreateWithdrawalKegFillingEquipmentDocument(document, innBeer, certificateBeer, kegFillingDocuments[document.ConnectToTapDocumentId.Value]);
                                }
                                else
                                {
                                    // Counted as failed in a manual summary even though the cancel
                                    // below may succeed.
                                    MarkDocumentFailed(document.Id);

                                    Exception cancelException = null;
                                    try
                                    {
                                        // Sets CancelState and updates the request time. If the
                                        // database throws here, the error goes into
                                        // commonErrorsDict and into the log state.
                                        SetCancelStateAndUpdateRequestDateTimeToWithdrawalDocument(document);
                                    }
                                    catch (Exception x)
                                    {
                                        cancelException = x;
                                        commonErrorsDict[DocumentType.Withdrawal] = x.Message;
                                    }

                                    // The state key includes the cancel error, if there was one. A
                                    // later cancel error with a different message is logged again,
                                    // and an identical one is skipped by continue.
                                    if (IsRepeatedDocumentState(document.Id, cancelException == null ? "keg document not exist" : "keg document not exist; " + GetErrorState(cancelException)))
                                        continue;

                                    deps.Log.Value.Error($"Keg beer document [{document.ConnectToTapDocumentId}] not exist! Withdrawal keg document cannot be create, document [{document.Id}] will be cancelled.");

                                    if (cancelException != null)
                                    {
                                        deps.Log.Value.Error($"Error while cancelling Chestny znak withdrawal document [{document.Id}].", cancelException);
                                    }
                                }
                            }
                            else
                            {
                                // A beer withdrawal without a keg link is sent directly with the
                                // beer Kpp and FiasId.
                                await CreateWithdrawalDocument(document, innBeer, config.Kpp, config.FiasId, certificateBeer);
                            }
                        }
                        else
                        {
                            // Non-beer documents are sent with null Kpp and FiasId.
                            await CreateWithdrawalDocument(document, innCommonMark, null, null, certificateCommonMark);
                        }

                        break;

                    case ChestnyZnakDocumentInfoState.CheckState:
                        // The same credentials as for creation, chosen by product group.
                        if (document.ProductGroup == ProductGroup.Beer)
                        {
                            await CheckWithdrawalDocumentState(document, innBeer, certificateBeer);
                        }
                        else
                        {
                            await CheckWithdrawalDocumentState(document, innCommonMark, certificateCommonMark);
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Builds and sends one keg connection document. On success it moves to CheckState with the
        /// Chestny znak document id. Document-level errors (barcode, document) set ErroredState for
        /// good. All other errors leave the state unchanged, so the next pass tries again. The
        /// request time is updated in finally for every outcome after validation.
        /// </summary>
        private async Task CreateKegFillingEquipmentDocument(IChestnyZnakDocumentInfoEntityItem document, string inn, string kpp, string fiasId, CertificateConfigModel certificate, bool isUseKegExpirationToChestnyZnak)
        {
            MarkDocumentProcessed(document.Id);

            // In the background, a document that already has a logged state does not repeat the
            // start line every period.
            if (!IsDocumentStateLogged(document.Id))
                deps.Log.Value.Info($"Start creation in Chestny znak KegFillingEquipment with ID [{document.Id}], Product ID [{document.ProductId}].");

            // Returns before the try, so invalid configuration does not update the request time
            // and leaves the document in CreateState for the next pass.
            if (!CanCreateDocument(document.Id, inn, kpp, fiasId))
            {
                MarkDocumentFailed(document.Id);
                return;
            }

            try
            {
                // Turns the stored commodity mark into the identification code sent as Cis. An
                // empty result throws DocumentException, which marks the document errored.
                var markCode = deps.BarcodeHelper.Value.GetIdentificationCodeFromMarkCode(document.CommodityMark);

                if (string.IsNullOrEmpty(markCode))
                    throw new DocumentException("CreateKegFillingEquipmentDocument code is empty", null);

                var documentData = new KegFillingEquipment
                {
                    ParticipantInn = inn,
                    KegCodes = new List<KegCode>
                    {
                        new KegCode
                        {
                            // Only the date part of ConnectDateTime is sent. ExpirationDate is
                            // sent only when the config option is on and the document has an
                            // expiry date.
                            Cis = markCode,
                            ConnectDate = document.ConnectDateTime.Date,
                            ExpirationDate = isUseKegExpirationToChestnyZnak ? document.ExpirationDateTime?.Date : null
                        }
                    }
                };

                // Kpp is used when it is set, and FiasId only when Kpp is empty.
                if (!string.IsNullOrEmpty(kpp))
                    documentData.ParticipantKpp = kpp;
                else if (!string.IsNullOrEmpty(fiasId))
                    documentData.FiasId = fiasId;
                else
                    throw new ConfigException("fiasId or kpp can not be empty");

                var resCreateDocument = await DocumentService
                    .CreateDocument(documentData, inn, certificate, ProductGroup.Beer.GetChestnyZnakString(), DocumentType.ConnectTap)
                    .ConfigureAwait(false);

                // CheckState with the returned id makes the next pass poll Chestny znak for
                // acceptance through CheckKegFillingDocumentState.
                deps.KegTapAndAmountDbOperations.Value.UpdateStateDocumentAndChestnyZnakDocumentId(document.Id, ChestnyZnakDocumentInfoState.CheckState, resCreateDocument.Id);
                deps.Log.Value.Info($"Successful creation in Chestny znak document with ID [{document.Id}].");

                // Pending in a manual summary, because the document is created but not checked
                // yet.
                MarkDocumentPending(document.Id);
                ResetDocumentState(document.Id);

                // An empty string clears the common error for this kind of document after a
                // success.
                commonErrorsDict[DocumentType.ConnectTap] = string.Empty;
            }
            catch (BarcodeException ex)
            {
                // A bad mark concerns only this document, so the common error is cleared and the
                // document gets ErroredState, which ends its processing.
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.ConnectTap] = string.Empty;
                deps.KegTapAndAmountDbOperations.Value.UpdateStateAndErrorDescriptionDocument(document.Id, ChestnyZnakDocumentInfoState.ErroredState, ex.Message);

                ResetDocumentState(document.Id);
                deps.Log.Value.Warn($"Unsuccessful creation in Chestny znak document with ID [{document.Id}]: {ex.Message}");
            }
            catch (DocumentException ex)
            {
                // Rejection of the document content is also final: ErroredState with the message,
                // plus the document body when the exception carries one.
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.ConnectTap] = string.Empty;
                deps.KegTapAndAmountDbOperations.Value.UpdateStateAndErrorDescriptionDocument(document.Id, ChestnyZnakDocumentInfoState.ErroredState, ex.Message);

                ResetDocumentState(document.Id);
                deps.Log.Value.Warn($"Unsuccessful creation in Chestny znak document with ID [{document.Id}]: {ex.Message}");
                if (ex.DocumentBody != null)
                {
                    deps.Log.Value.Warn("Document body: " + ex.DocumentBody);
                }
            }
            catch (SignerException ex)
            {
                // Signing failures block every later creation, so the flag ends the keg loop after
                // this document.
                MarkDocumentFailed(document.Id);
                stopDocumentProcessing = true;
                commonErrorsDict[DocumentType.ConnectTap] = UIResources.SignerError;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error($"Failed signing operation creation a document with ID [{document.Id}].", ex);
            }
            catch (ConfigException ex)
            {
                // Configuration, caller, authorization and other errors leave the document in
                // CreateState, so it is retried next pass. The log line is repeated only when the
                // error changes.
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.ConnectTap] = UIResources.ConfigError;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error($"Error in configuration when operating on a document with ID [{document.Id}].", ex);
            }
            catch (CallerException ex)
            {
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.ConnectTap] = UIResources.CallerError;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error($"Error in ChestnyZnak caller when operating on a document with ID [{document.Id}].", ex);
            }
            catch (UnauthorizedException ex)
            {
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.ConnectTap] = UIResources.UnauthorizedAccess;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error($"Unauthorized access when operating on document with ID [{document.Id}]", ex);
            }
            catch (Exception ex)
            {
                // Any other exception stores its raw message as the common error for keg
                // documents.
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.ConnectTap] = ex.Message;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error($"Error while creating Chestny znak document with ID [{document.Id}].", ex);
            }
            finally
            {
                // Runs for every outcome that got past CanCreateDocument, including the early
                // returns of the repeat checks.
                deps.KegTapAndAmountDbOperations.Value.UpdateRequestDateTime(document.Id);
            }
        }

        /// <summary>
        /// Создаёт документы УСО для продаж, по которым документы ещё не созданы или не были приняты
        /// </summary>
        public void CreateOsuDocuments()
        {
            try
            {
                // Runs the async work on the thread pool and blocks until it ends. The
                // AggregateException from Wait is unwrapped below.
                Task.Run(() => CreateOsuDocumentsAsync(null)).Wait();
            }
            catch (AggregateException e)
            {
                // Throws the first inner exception, so callers catch the original exception type
                // rather than AggregateException.
                throw e.Flatten().InnerExceptions.FirstOrDefault() ?? e;
            }
        }

        /// <summary>
        /// Создаёт документы УСО для продаж, по которым документы ещё не созданы или не были приняты, и сообщает о ходе отправки
        /// </summary>
        public async Task CreateOsuDocumentsAsync(IProgress<OsuDocumentsSendingProgress> progress)
        {
            // Logged only when another pass holds the semaphore at this moment.
            LogIfWaitingForExchangeInProgress("Creation of Chestny znak OSU documents");
            // Waits for any pass in progress, so new OSU documents are not created while a pass is
            // running.
            await semaphoreProcessDocuments.WaitAsync().ConfigureAwait(false);
            try
            {
                await CreateOsuDocumentsInternalAsync(progress).ConfigureAwait(false);
            }
            finally
            {
                semaphoreProcessDocuments.Release();
            }
        }

        /// <summary>
        /// Picks the sales that have no OSU document or whose document failed, groups them into one
        /// new OSU document per cheque, and sends each group. Document and HTTP errors of one group
        /// are recorded on its document and counted. Any other error stops the remaining groups and
        /// is rethrown after its common error text is set. Callers hold the semaphore.
        /// </summary>
        internal async Task CreateOsuDocumentsInternalAsync(IProgress<OsuDocumentsSendingProgress> progress = null)
        {
            // Filled as documents are created, so the finally block updates the request time of
            // every created document even when sending stops early.
            var createdDocumentIds = new List<Guid>();
            try
            {
                var config = deps.ConfigService.Value.GetConfig();
                var inn = config.IsUseBeerSettingsInCommonMark ? config.Inn : config.InnCommonMark;
                var certificate = config.IsUseBeerSettingsInCommonMark ? config.Certificate : config.CertificateCommonMark;

                // CreateState is included with the error states: a document left unsent by an
                // earlier aborted run gets its sales picked up again.
                var failedOsuDocumentIds = new HashSet<Guid>(
                    deps.CommonMarkDbOperations.Value.GetAllOsuDocuments().Where(x =>
                        x.State == ChestnyZnakDocumentInfoState.CreateState ||
                        x.State == ChestnyZnakDocumentInfoState.ErroredState ||
                        x.State == ChestnyZnakDocumentInfoState.CancelErrorState).Select(x => x.Id));

                // Documents that exist already and are not in a failed state will not be
                // resent, so their sales should not be sent now either
                var commonMarkSales = deps.CommonMarkDbOperations.Value.GetCommonMarkSales()
                    .Where(c => !c.DocumentId.HasValue || failedOsuDocumentIds.Contains(c.DocumentId.Value))
                    .ToList();

                deps.Log.Value.Info($"Start creation in Chestny znak osu documents. Sales count: {commonMarkSales.Count}");

                // With no sales, zero progress is reported and the common error is cleared, so the
                // UI does not keep an old error.
                if (!commonMarkSales.Any())
                {
                    deps.Log.Value.Info("No sales to create osu documents, nothing to send.");
                    ReportOsuProgress(progress, 0, 0, 0);
                    commonErrorsDict[DocumentType.OsuDocument] = string.Empty;
                    return;
                }

                // One timestamp is shared by every document of this run and sent as their
                // RequestDate.
                var creationDateTime = DateTime.Now;

                // One group per cheque number, sale date, session number and product group.
                // Example: two beer sales of cheque 15 on the same day and session form one
                // document, and a sale of another product group on the same cheque forms a second
                // one.
                var salesGroups = commonMarkSales.GroupBy(c => new { c.ChequeNumber, Date = c.SaleDateTime.Date, c.CafeSessionNumber, c.ProductGroup }).ToList();

                foreach (var sale in salesGroups)
                {
                    // A new local document is created for every group. The old failed document of
                    // resent sales stays, and the sales are moved to the new one.
                    var documentId = deps.CommonMarkDbOperations.Value.CreateNewOsuDocument(creationDateTime, sale.Key.ProductGroup);
                    createdDocumentIds.Add(documentId);

                    // Sets DocumentId on the in-memory sales. The list is saved in one call below.
                    foreach (var c in sale)
                        c.DocumentId = documentId;
                }

                // Saved before any sending. If sending then stops, these sales already point to
                // the new documents, which stay in CreateState and are selected again by the next
                // run.
                deps.CommonMarkDbOperations.Value.UpdateCommonMarkSalesDocumentId(commonMarkSales.Select(c => (c.Id, c.DocumentId.Value)).ToList());

                foreach (var createdDocumentId in createdDocumentIds)
                {
                    // Marks every new document as not sent yet before the first request.
                    deps.CommonMarkDbOperations.Value.UpdateStateOsuDocument(createdDocumentId, ChestnyZnakDocumentInfoState.CreateState);
                }

                int succeededCount = 0;
                int failedCount = 0;
                // The first report gives the total with zero done, before the first request.
                ReportOsuProgress(progress, salesGroups.Count, succeededCount, failedCount);

                foreach (var sales in salesGroups)
                {
                    // A group always has at least one sale, and its DocumentId was set above.
                    var documentId = sales.First().DocumentId.Value;
                    var productGroup = sales.First().ProductGroup;

                    // Amount is cast to int, which drops any fractional part: an amount of 2.7 is
                    // sent as 2.
                    var documentData = new OsuDocument
                    {
                        Inn = inn,
                        PrimaryDocumentNumber = sales.Key.ChequeNumber,
                        PrimaryDocumentDate = sales.Key.Date,
                        RequestDate = creationDateTime,
                        PrimaryDocuments = sales.Select(c => new ChequeProductData
                        {
                            Gtin = c.Gtin,
                            Quantity = (int)c.Amount
                        }).ToList()
                    };

                    try
                    {
                        var resCreateDocument = await DocumentService
                            .CreateDocument(documentData, inn, certificate, productGroup, DocumentType.OsuDocument)
                            .ConfigureAwait(false);

                        // Accepted for checking: the next ProcessDocuments pass polls it through
                        // CheckOsuDocumentState.
                        deps.CommonMarkDbOperations.Value.UpdateOsuDocumentStateAndChestnyZnakDocumentId(documentId, ChestnyZnakDocumentInfoState.CheckState, resCreateDocument.Id);
                        deps.Log.Value.Info($"Successful creation in Chestny znak document with ID [{documentId}].");
                        succeededCount++;
                    }
                    catch (DocumentException ex)
                    {
                        // The error is written to this document, so the common error is cleared
                        // and the loop goes on with the next group.
                        commonErrorsDict[DocumentType.OsuDocument] = string.Empty;
                        deps.CommonMarkDbOperations.Value.UpdateOsuDocumentStateAndErrorDescriptionDocument(documentId, ChestnyZnakDocumentInfoState.ErroredState, ex.Message);
                        deps.Log.Value.Warn($"Unsuccessful creation in Chestny znak document with ID [{documentId}]: {ex.Message}");
                        if (ex.DocumentBody != null)
                        {
                            deps.Log.Value.Warn("Document body: " + ex.DocumentBody);
                        }
                        failedCount++;
                    }
                    catch (CallerException ex)
                    {
                        // HTTP errors of one request are also handled per document. The outer
                        // CallerException catch sees only those thrown outside this inner try.
                        commonErrorsDict[DocumentType.OsuDocument] = string.Empty;
                        deps.CommonMarkDbOperations.Value.UpdateOsuDocumentStateAndErrorDescriptionDocument(documentId, ChestnyZnakDocumentInfoState.ErroredState, ex.Message);
                        // The inner exception message is added when there is one, because it often
                        // holds the transport detail.
                        deps.Log.Value.Warn($"Unsuccessful creation in Chestny znak document with ID [{documentId}] (HTTP error): {ex.Message}{(ex.InnerException == null ? string.Empty : " (" + ex.InnerException.Message + ")")}");
                        failedCount++;
                    }

                    // Reported after every group, whether it succeeded or failed.
                    ReportOsuProgress(progress, salesGroups.Count, succeededCount, failedCount);
                }

                deps.Log.Value.Info($"Finished creation in Chestny znak osu documents. Total: {salesGroups.Count}, succeeded: {succeededCount}, failed: {failedCount}.");

                // Cleared even when some documents failed, because those failures are stored on
                // the documents themselves.
                commonErrorsDict[DocumentType.OsuDocument] = string.Empty;
            }
            catch (SignerException)
            {
                // The outer catches set a UI text for the error kind and rethrow. Groups not
                // reached yet stay in CreateState.
                commonErrorsDict[DocumentType.OsuDocument] = UIResources.SignerError;
                throw;
            }
            catch (ConfigException)
            {
                commonErrorsDict[DocumentType.OsuDocument] = UIResources.ConfigError;
                throw;
            }
            catch (CallerException)
            {
                commonErrorsDict[DocumentType.OsuDocument] = UIResources.CallerError;
                throw;
            }
            catch (UnauthorizedException)
            {
                commonErrorsDict[DocumentType.OsuDocument] = UIResources.UnauthorizedAccess;
                throw;
            }
            catch (TaskCanceledException e)
            {
                // A timed-out request is rethrown as CallerException, so callers see one exception
                // type for connection problems, with the original kept as the inner exception.
                commonErrorsDict[DocumentType.OsuDocument] = UIResources.CallerError;
                throw new CallerException("Creation of Chestny znak OSU documents is interrupted by a request timeout: " + e.Message, e);
            }
            catch (Exception ex)
            {
                commonErrorsDict[DocumentType.OsuDocument] = ex.Message;
                throw;
            }
            finally
            {
                // Updates the request time of each document created in this run, including those
                // never sent.
                foreach (var createdDocumentId in createdDocumentIds)
                {
                    deps.CommonMarkDbOperations.Value.UpdateOsuDocumentRequestDateTime(createdDocumentId);
                }
            }
        }

        /// <summary>
        /// A null progress is allowed. Exceptions from the report handler are only logged, so a
        /// failing UI handler cannot stop the sending.
        /// </summary>
        private void ReportOsuProgress(IProgress<OsuDocumentsSendingProgress> progress, int total, int succeeded, int failed)
        {
            if (progress == null)
                return;

            try
            {
                progress.Report(new OsuDocumentsSendingProgress(total, succeeded, failed));
            }
            catch (Exception ex)
            {
                deps.Log.Value.Warn("Error while reporting osu documents sending progress: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds and sends one withdrawal document from its stored JSON marks. On success it moves
        /// to CheckState. A DocumentException sets ErroredState for good. All other errors leave it
        /// in CreateState for the next pass. The request time is updated in finally.
        /// </summary>
        private async Task CreateWithdrawalDocument(IChestnyZnakWithdrawalDocumentEntityItem document, string inn, string kpp, string fiasId, CertificateConfigModel certificate)
        {
            MarkDocumentProcessed(document.Id);

            try
            {
                if (!IsDocumentStateLogged(document.Id))
                    deps.Log.Value.Info($"Start creation in Chestny znak document withdrawal with ID [{document.Id}].");

                // Read before building the document and sent as its RequestDate.
                var requestDateTime = DateTime.Now;

                // CommodityMarks holds a JSON array of mark strings. An empty array makes
                // marks.First() throw InvalidOperationException, which the general catch handles
                // and the document stays in CreateState.
                var marks = JsonConverter.DeserializeFromString<List<string>>(document.CommodityMarks);

                // If the first element itself starts with '[', it is read as the text of another
                // JSON array and parsed again, once for each level of nesting. Example: an array
                // whose only element is the text of an array of marks is unwrapped once.
                while (marks.First()[0] == '[')
                {
                    if (!IsDocumentStateLogged(document.Id))
                        deps.Log.Value.Warn("Error while DeserializeFromString from document.CommodityMarks = [" + document.CommodityMarks + "]. Try deserialaize again marks.first = [" + marks.FirstOrDefault() + "].");
                    marks = JsonConverter.DeserializeFromString<List<string>>(marks.First());
                }

                string primaryDocumentType = null;
                string primaryDocumentNumber = null;
                DateTime? primaryDocumentDate = null;
                string primaryDocumentName = null;
                // Every reason except SaleBeer gets the primary document fields: the document's
                // own id as number, type "OTHER", the current time and a fixed name. For SaleBeer
                // all four stay null.
                if (document.WithdrawalReason != WithdrawalReason.SaleBeer)
                {
                    primaryDocumentNumber = document.Id.ToString();
                    primaryDocumentType = "OTHER";
                    primaryDocumentDate = DateTime.Now;
                    primaryDocumentName = "Вывод из оборота";
                }

                // Each mark goes through the barcode helper to its identification code. Kpp and
                // FiasId are passed as given, so they are null for non-beer documents.
                var documentData = new WithdrawalDocument
                {
                    Inn = inn,
                    RequestDate = requestDateTime,
                    Action = document.WithdrawalReason.GetChestnyZnakString(),
                    PrimaryDocumentType = primaryDocumentType,
                    PrimaryDocumentNumber = primaryDocumentNumber,
                    PrimaryDocumentDate = primaryDocumentDate,
                    PrimaryDocumentName = primaryDocumentName,
                    Products = marks.Select(x => new KegProductData
                    {
                        CommodityMark = deps.BarcodeHelper.Value.GetIdentificationCodeFromMarkCode(x)
                    }).ToList(),
                    Kpp = kpp,
                    FiasId = fiasId
                };

                // Only DocumentException is handled here, as a final error of this document. Every
                // other exception goes to the outer catches, which leave the state unchanged.
                try
                {
                    var resCreateDocument = await DocumentService
                        .CreateDocument(documentData, inn, certificate, document.ProductGroup.GetChestnyZnakString(), DocumentType.Withdrawal)
                        .ConfigureAwait(false);

                    // CheckState with the returned id makes the next pass poll its acceptance.
                    deps.CommonMarkDbOperations.Value.UpdateWithdrawalDocumentStateAndChestnyZnakDocumentId(document.Id, ChestnyZnakDocumentInfoState.CheckState, resCreateDocument.Id);
                    deps.Log.Value.Info($"Successful creation in Chestny znak document with ID [{document.Id}].");

                    MarkDocumentPending(document.Id);
                    ResetDocumentState(document.Id);
                }
                catch (DocumentException ex)
                {
                    // A rejected document gets ErroredState and is not sent again. Its stored log
                    // state is removed.
                    MarkDocumentFailed(document.Id);
                    commonErrorsDict[DocumentType.Withdrawal] = string.Empty;
                    deps.CommonMarkDbOperations.Value.UpdateWithdrawalDocumentStateAndErrorDescriptionDocument(document.Id, ChestnyZnakDocumentInfoState.ErroredState, ex.Message);

                    ResetDocumentState(document.Id);
                    deps.Log.Value.Warn($"Unsuccessful creation in Chestny znak document with ID [{document.Id}]: {ex.Message}");
                    if (ex.DocumentBody != null)
                    {
                        deps.Log.Value.Warn("Document body: " + ex.DocumentBody);
                    }
                }

                // Reached after success and after a DocumentException, which is stored on the
                // document, so both clear the common error.
                commonErrorsDict[DocumentType.Withdrawal] = string.Empty;
            }
            catch (SignerException ex)
            {
                // Signing failures set the stop flag, so the rest of the withdrawal documents wait
                // for the next pass.
                MarkDocumentFailed(document.Id);
                stopDocumentProcessing = true;
                commonErrorsDict[DocumentType.Withdrawal] = UIResources.SignerError;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error("Failed signing operation creation a document.", ex);
            }
            catch (ConfigException ex)
            {
                // Config, caller, authorization and other errors leave the document in CreateState
                // for a retry. The error line is logged again only when the error changes.
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.Withdrawal] = UIResources.ConfigError;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error("Error in configuration when operating on a document.", ex);
            }
            catch (CallerException ex)
            {
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.Withdrawal] = UIResources.CallerError;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error("Error in ChestnyZnak caller when operating on a document.", ex);
            }
            catch (UnauthorizedException ex)
            {
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.Withdrawal] = UIResources.UnauthorizedAccess;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error("Unauthorized access when operating on document.", ex);
            }
            catch (Exception ex)
            {
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.Withdrawal] = ex.Message;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error("Error while creating Chestny znak document.", ex);
            }
            finally
            {
                // Runs for every outcome, including the early returns of the repeat checks.
                deps.CommonMarkDbOperations.Value.UpdateWithdrawalDocumentRequestDateTime(document.Id);
            }
        }

        /// <summary>
        /// Decides what to do with a beer withdrawal from the state of its keg document, taken from
        /// the snapshot of this pass. An accepted keg document lets it be sent. A failed one
        /// cancels it. One still in progress leaves it pending. Any other state leaves it unsent
        /// and failed in the summary.
        /// </summary>
        private async Task CreateWithdrawalKegFillingEquipmentDocument(IChestnyZnakWithdrawalDocumentEntityItem document, string inn, CertificateConfigModel certificate, IChestnyZnakDocumentInfoEntityItem kegFillingDocumentEquipment)
        {
            MarkDocumentProcessed(document.Id);

            try
            {
                // Supplies the beer Kpp and FiasId for the withdrawal.
                var config = deps.ConfigService.Value.GetConfig();

                // Only a keg document accepted by Chestny znak allows the withdrawal to be
                // created. CreateWithdrawalDocument then records the outcome and the request time
                // itself.
                if (kegFillingDocumentEquipment.ChestnyZnakState == ChestnyZnakDocumentInfoState.CheckOkState)
                {
                    await CreateWithdrawalDocument(document, inn, config.Kpp, config.FiasId, certificate);
                }
                else if (kegFillingDocumentEquipment.ChestnyZnakState == ChestnyZnakDocumentInfoState.ErroredState || kegFillingDocumentEquipment.ChestnyZnakState == ChestnyZnakDocumentInfoState.CheckFailedState)
                {
                    // A keg document that errored or failed its check can never be accepted, so
                    // the withdrawal is cancelled for good.
                    MarkDocumentFailed(document.Id);
                    deps.CommonMarkDbOperations.Value.UpdateStateWithdrawalDocument(document.Id, ChestnyZnakDocumentInfoState.CancelState);

                    if (!IsRepeatedDocumentState(document.Id, $"cancelled: keg document {kegFillingDocumentEquipment.ChestnyZnakState}"))
                        deps.Log.Value.Warn($"Withdrawal document [{document.Id}] is cancelled: keg document [{kegFillingDocumentEquipment.Id}] is {kegFillingDocumentEquipment.ChestnyZnakState} in Chestny znak.");

                    // Updated here because this path does not call CreateWithdrawalDocument.
                    deps.CommonMarkDbOperations.Value.UpdateWithdrawalDocumentRequestDateTime(document.Id);
                }
                else if (kegFillingDocumentEquipment.ChestnyZnakState == ChestnyZnakDocumentInfoState.CreateState || kegFillingDocumentEquipment.ChestnyZnakState == ChestnyZnakDocumentInfoState.CheckState)
                {
                    // Nothing is written: the withdrawal stays in CreateState until a later pass
                    // sees its keg document accepted.
                    MarkDocumentPending(document.Id);
                }
                else
                {
                    // Any other keg state, for example a cancelled keg document, leaves the
                    // withdrawal in CreateState. It is checked again every pass and logged once
                    // for each keg state.
                    MarkDocumentFailed(document.Id);

                    if (!IsRepeatedDocumentState(document.Id, $"keg document {kegFillingDocumentEquipment.ChestnyZnakState}"))
                        deps.Log.Value.Warn($"Withdrawal document [{document.Id}] is not sent: keg document [{kegFillingDocumentEquipment.Id}] is {kegFillingDocumentEquipment.ChestnyZnakState} and will not be checked in Chestny znak.");
                }
            }
            catch (Exception ex)
            {
                // Failures here, such as reading config, leave the withdrawal in CreateState and
                // store the message as the common withdrawal error.
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.Withdrawal] = ex.Message;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error("Error while creating Chestny znak document.", ex);
            }
        }

        /// <summary>
        /// Cancels a withdrawal whose keg document does not exist. Both calls may throw, and the
        /// caller catches that.
        /// </summary>
        private void SetCancelStateAndUpdateRequestDateTimeToWithdrawalDocument(IChestnyZnakWithdrawalDocumentEntityItem document)
        {
            deps.CommonMarkDbOperations.Value.UpdateStateWithdrawalDocument(document.Id, ChestnyZnakDocumentInfoState.CancelState);
            deps.CommonMarkDbOperations.Value.UpdateWithdrawalDocumentRequestDateTime(document.Id);
        }

        /// <summary>
        /// Polls Chestny znak for a keg document already created. CheckedOk moves it to
        /// CheckOkState, and any other status keeps it in CheckState for the next pass. A
        /// DocumentException sets CheckFailedState for good. Other errors leave the state
        /// unchanged.
        /// </summary>
        private async Task CheckKegFillingDocumentState(IChestnyZnakDocumentInfoEntityItem document)
        {
            MarkDocumentProcessed(document.Id);

            if (!IsDocumentStateLogged(document.Id))
                deps.Log.Value.Info($"Start checking in Chestny znak document with ID [{document.Id}].");

            try
            {
                // A document in CheckState without a Chestny znak id cannot be polled. The
                // exception goes to the general catch and the state stays, so the error repeats
                // every pass but is logged once.
                if (!document.ChestnyZnakDocumentId.HasValue)
                    throw new ArgumentNullException("ChestnyZnakDocumentId is null");

                // Keg documents are always checked with the beer identity and certificate.
                var config = deps.ConfigService.Value.GetConfig();

                var res = await DocumentService
                    .GetDocumentContent(document.ChestnyZnakDocumentId.Value, config.Inn, config.Certificate, ProductGroup.Beer.GetChestnyZnakString());

                // Only CheckedOk is final. Any other status is logged once for each distinct
                // status and checked again next pass.
                if (res.Status == DocumentStatus.CheckedOk)
                {
                    deps.KegTapAndAmountDbOperations.Value.UpdateStateDocument(document.Id, ChestnyZnakDocumentInfoState.CheckOkState);
                    ResetDocumentState(document.Id);
                    deps.Log.Value.Info($"Successful checking in Chestny znak document with ID [{document.Id}].");
                }
                else
                {
                    // Counted as pending in a manual summary, because Chestny znak has not
                    // accepted it yet.
                    MarkDocumentPending(document.Id);

                    if (!IsRepeatedDocumentState(document.Id, $"status: {res.Status}"))
                        deps.Log.Value.Info($"Chestny znak document with ID [{document.Id}] is not checked yet, status: {res.Status}. It will be checked in the next exchange.");
                }

                // Reached after accepted and pending results, and it clears the keg common error.
                commonErrorsDict[DocumentType.ConnectTap] = string.Empty;
            }
            catch (DocumentException ex)
            {
                // A rejection from Chestny znak is final: CheckFailedState with the message. It
                // also cancels any beer withdrawal linked to this keg document on its next pass.
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.ConnectTap] = string.Empty;
                deps.KegTapAndAmountDbOperations.Value.UpdateStateAndErrorDescriptionDocument(document.Id, ChestnyZnakDocumentInfoState.CheckFailedState, ex.Message);

                ResetDocumentState(document.Id);
                deps.Log.Value.Warn($"Unsuccessful checking Chestny znak document with ID [{document.Id}]: {ex.Message}");
                if (ex.DocumentBody != null)
                {
                    deps.Log.Value.Warn("Document body: " + ex.DocumentBody);
                }
            }
            catch (SignerException ex)
            {
                // Unlike creation, a signing failure during a check does not set the stop flag, so
                // the remaining documents are still checked.
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.ConnectTap] = UIResources.SignerError;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error($"Failed signing operation checking document state with ID [{document.Id}].", ex);
            }
            catch (UnauthorizedException ex)
            {
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.ConnectTap] = UIResources.UnauthorizedAccess;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error($"Unauthorized access when operating on document with ID [{document.Id}]", ex);
            }
            catch (CallerException ex)
            {
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.ConnectTap] = UIResources.CallerError;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error($"Error in ChestnyZnak caller when operating on a document with ID [{document.Id}].", ex);
            }
            catch (Exception ex)
            {
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.ConnectTap] = ex.Message;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error($"Error while checking Chestny znak document with ID [{document.Id}].", ex);
            }
            finally
            {
                // Runs for every outcome, including the early returns of the repeat checks.
                deps.KegTapAndAmountDbOperations.Value.UpdateRequestDateTime(document.Id);
            }
        }

        /// <summary>
        /// Проверяет состояние документов УСО в Честном знаке.
        /// Без параметра проверяются все ожидающие проверки документы.
        /// </summary>
        public void CheckOsuDocumentsState(IReadOnlyCollection<IChestnyZnakOsuDocumentEntityItem> documents = null)
        {
            // Manual check: it blocks until done and sets neither AsyncLocal value, so every line
            // is logged and no summary is collected. Null documents means every OSU document in
            // CheckState.
            deps.Log.Value.Info("Manual check of Chestny znak OSU documents started.");
            LogIfWaitingForExchangeInProgress("Manual check of Chestny znak OSU documents");
            try
            {
                // The semaphore is taken inside the pool task, so the check never overlaps a
                // background pass or another manual call.
                Task.Run(async () =>
                {
                    await semaphoreProcessDocuments.WaitAsync().ConfigureAwait(false);
                    try
                    {
                        await CheckOsuDocumentsStateAsync(documents).ConfigureAwait(false);
                    }
                    finally
                    {
                        semaphoreProcessDocuments.Release();
                    }
                }).Wait();
                deps.Log.Value.Info("Manual check of Chestny znak OSU documents finished.");
            }
            catch (AggregateException e)
            {
                // Logs the failure with the type of the first inner exception, then rethrows that
                // exception rather than the AggregateException.
                var ex = e.Flatten().InnerExceptions.FirstOrDefault() ?? e;
                deps.Log.Value.Info("Manual check of Chestny znak OSU documents failed (" + ex.GetType().Name + ").");
                throw ex;
            }
        }

        /// <summary>
        /// Given documents are checked as passed, whatever their state. Null selects the documents
        /// in CheckState from the database. Cancellation stops it between documents.
        /// </summary>
        private async Task CheckOsuDocumentsStateAsync(IReadOnlyCollection<IChestnyZnakOsuDocumentEntityItem> documents = null)
        {
            if (documents == null)
                documents = deps.CommonMarkDbOperations.Value.GetAllOsuDocuments().Where(x => x.State == ChestnyZnakDocumentInfoState.CheckState).ToList();

            foreach (var document in documents)
            {
                // Returning early leaves the remaining documents in CheckState for a later pass.
                if (cts.IsCancellationRequested)
                    return;

                await CheckOsuDocumentState(document).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Polls one OSU document with the common-mark identity and certificate. CheckedOk moves it
        /// to CheckOkState, and any other status leaves it for the next pass. A DocumentException
        /// sets CheckFailedState for good. Other errors leave the state unchanged.
        /// </summary>
        private async Task CheckOsuDocumentState(IChestnyZnakOsuDocumentEntityItem document)
        {
            MarkDocumentProcessed(document.Id);

            if (!IsDocumentStateLogged(document.Id))
                deps.Log.Value.Info($"Start checking in Chestny znak document with ID [{document.Id}].");

            try
            {
                // Read for every document, so a settings change takes effect even within one call.
                var config = deps.ConfigService.Value.GetConfig();
                var inn = config.IsUseBeerSettingsInCommonMark ? config.Inn : config.InnCommonMark;
                var certificate = config.IsUseBeerSettingsInCommonMark ? config.Certificate : config.CertificateCommonMark;

                // A document never sent has no Chestny znak id. The exception goes to the general
                // catch and the state stays as it is.
                if (!document.DocumentId.HasValue)
                    throw new ArgumentNullException("DocumentId is null");

                // ProductGroup is passed as stored on the document, without the string conversion
                // the other document kinds use.
                var res = await DocumentService
                    .GetDocumentContent(document.DocumentId.Value, inn, certificate, document.ProductGroup)
                    .ConfigureAwait(false);

                // Only CheckedOk is final. Other statuses are logged once per status in the
                // background.
                if (res.Status == DocumentStatus.CheckedOk)
                {
                    deps.CommonMarkDbOperations.Value.UpdateStateOsuDocument(document.Id, ChestnyZnakDocumentInfoState.CheckOkState);
                    ResetDocumentState(document.Id);
                    deps.Log.Value.Info($"Successful checking in Chestny znak document with ID [{document.Id}].");
                }
                else
                {
                    MarkDocumentPending(document.Id);

                    if (!IsRepeatedDocumentState(document.Id, $"status: {res.Status}"))
                        deps.Log.Value.Info($"Chestny znak document with ID [{document.Id}] is not checked yet, status: {res.Status}. It will be checked in the next exchange.");
                }

                // Reached after accepted and pending results, and it clears the OSU common error.
                commonErrorsDict[DocumentType.OsuDocument] = string.Empty;
            }
            catch (DocumentException ex)
            {
                // Final rejection: CheckFailedState with the message. Its sales are not picked up
                // by CreateOsuDocuments, because that state is not in its failed set.
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.OsuDocument] = string.Empty;
                deps.CommonMarkDbOperations.Value.UpdateOsuDocumentStateAndErrorDescriptionDocument(document.Id, ChestnyZnakDocumentInfoState.CheckFailedState, ex.Message);

                ResetDocumentState(document.Id);
                deps.Log.Value.Warn($"Unsuccessful checking Chestny znak document with ID [{document.Id}]: {ex.Message}");
                if (ex.DocumentBody != null)
                {
                    deps.Log.Value.Warn("Document body: " + ex.DocumentBody);
                }
            }
            catch (SignerException ex)
            {
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.OsuDocument] = UIResources.SignerError;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error($"Failed signing operation checking document state with ID [{document.Id}].", ex);
            }
            catch (UnauthorizedException ex)
            {
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.OsuDocument] = UIResources.UnauthorizedAccess;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error($"Unauthorized access when operating on document with ID [{document.Id}]", ex);
            }
            catch (CallerException ex)
            {
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.OsuDocument] = UIResources.CallerError;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error($"Error in ChestnyZnak caller when operating on a document with ID [{document.Id}].", ex);
            }
            catch (Exception ex)
            {
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.OsuDocument] = ex.Message;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error($"Error while checking Chestny znak document with ID [{document.Id}].", ex);
            }
            finally
            {
                // Runs for every outcome, including the early returns of the repeat checks.
                deps.CommonMarkDbOperations.Value.UpdateOsuDocumentRequestDateTime(document.Id);
            }
        }

        /// <summary>
        /// Polls one withdrawal document with credentials chosen by the caller from its product
        /// group. The state changes follow the same rules as for OSU and keg checks: CheckOkState,
        /// unchanged and pending, CheckFailedState on DocumentException, or unchanged on other
        /// errors.
        /// </summary>
        private async Task CheckWithdrawalDocumentState(IChestnyZnakWithdrawalDocumentEntityItem document, string inn, CertificateConfigModel certificate)
        {
            MarkDocumentProcessed(document.Id);

            if (!IsDocumentStateLogged(document.Id))
                deps.Log.Value.Info($"Start checking in Chestny znak document with ID [{document.Id}].");

            try
            {
                // Without the Chestny znak id nothing can be polled. The general catch keeps the
                // document in CheckState and logs the error once.
                if (!document.DocumentId.HasValue)
                    throw new ArgumentNullException("DocumentId is null");

                var res = await DocumentService
                    .GetDocumentContent(document.DocumentId.Value, inn, certificate, document.ProductGroup.GetChestnyZnakString());

                // CheckedOk is the only status that completes the withdrawal.
                if (res.Status == DocumentStatus.CheckedOk)
                {
                    deps.CommonMarkDbOperations.Value.UpdateStateWithdrawalDocument(document.Id, ChestnyZnakDocumentInfoState.CheckOkState);
                    ResetDocumentState(document.Id);
                    deps.Log.Value.Info($"Successful checking in Chestny znak document with ID [{document.Id}].");
                }
                else
                {
                    MarkDocumentPending(document.Id);

                    if (!IsRepeatedDocumentState(document.Id, $"status: {res.Status}"))
                        deps.Log.Value.Info($"Chestny znak document with ID [{document.Id}] is not checked yet, status: {res.Status}. It will be checked in the next exchange.");
                }

                // Reached after accepted and pending results, and it clears the withdrawal common
                // error.
                commonErrorsDict[DocumentType.Withdrawal] = string.Empty;
            }
            catch (DocumentException ex)
            {
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.Withdrawal] = string.Empty;
                // Rejected in Chestny znak: CheckFailedState ends processing of this withdrawal.
                deps.CommonMarkDbOperations.Value.UpdateWithdrawalDocumentStateAndErrorDescriptionDocument(document.Id, ChestnyZnakDocumentInfoState.CheckFailedState, ex.Message);

                ResetDocumentState(document.Id);
                deps.Log.Value.Warn($"Unsuccessful checking Chestny znak document with ID [{document.Id}]: {ex.Message}");
                if (ex.DocumentBody != null)
                {
                    deps.Log.Value.Warn("Document body: " + ex.DocumentBody);
                }
            }
            catch (SignerException ex)
            {
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.Withdrawal] = UIResources.SignerError;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error($"Failed signing operation checking document state with ID [{document.Id}].", ex);
            }
            catch (UnauthorizedException ex)
            {
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.Withdrawal] = UIResources.UnauthorizedAccess;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error($"Unauthorized access when operating on document with ID [{document.Id}]", ex);
            }
            catch (CallerException ex)
            {
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.Withdrawal] = UIResources.CallerError;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error($"Error in ChestnyZnak caller when operating on a document with ID [{document.Id}].", ex);
            }
            catch (Exception ex)
            {
                MarkDocumentFailed(document.Id);
                commonErrorsDict[DocumentType.Withdrawal] = ex.Message;

                if (IsRepeatedDocumentState(document.Id, GetErrorState(ex)))
                    return;

                deps.Log.Value.Error($"Error while checking Chestny znak document with ID [{document.Id}].", ex);
            }
            finally
            {
                // Runs for every outcome, including the early returns of the repeat checks.
                deps.CommonMarkDbOperations.Value.UpdateWithdrawalDocumentRequestDateTime(document.Id);
            }
        }

        /// <summary>
        /// Requires a non-blank inn and exactly one of kpp and fiasId. Examples: kpp set and fiasId
        /// blank gives true; both blank gives false; both set gives false. Each rejection is stored
        /// as a log state, so in the background it is logged once until it changes. Success does
        /// not clear the stored state.
        /// </summary>
        internal bool CanCreateDocument(Guid documentId, string inn, string kpp, string fiasId)
        {
            if (string.IsNullOrWhiteSpace(inn))
            {
                if (!IsRepeatedDocumentState(documentId, "config: inn"))
                    deps.Log.Value.Error($"Error while creation in Chestny znak document with ID [{documentId}]: Не задан один из обязательных параметров: ИНН.");
                return false;
            }

            if (string.IsNullOrWhiteSpace(kpp) && string.IsNullOrWhiteSpace(fiasId))
            {
                if (!IsRepeatedDocumentState(documentId, "config: kpp-or-fias"))
                    deps.Log.Value.Error($"Error while creation in Chestny znak document with ID [{documentId}]: Не задан один из обязательных параметров: КПП или ФИАС ID.");
                return false;
            }

            if (!string.IsNullOrWhiteSpace(kpp) && !string.IsNullOrWhiteSpace(fiasId))
            {
                if (!IsRepeatedDocumentState(documentId, "config: kpp-and-fias"))
                    deps.Log.Value.Error($"Error while creation in Chestny znak document with ID [{documentId}]: Заданы одновременно КПП и ФИАС ID, необходимо задать одно из двух.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Logs only that the caller will wait. The wait itself happens when the caller takes the
        /// semaphore.
        /// </summary>
        private void LogIfWaitingForExchangeInProgress(string action)
        {
            if (IsDocumentsProcessingInProgress)
            {
                deps.Log.Value.Info($"{action}: waiting for the Chestny znak documents processing in progress to finish.");
            }
        }

        /// <summary>
        /// The ids become the filter of ProcessDocuments. An empty array selects all pending
        /// documents, the same as null.
        /// </summary>
        private async Task SendSelectedDocumentsAsync(params Guid[] ids)
        {
            await ProcessDocuments(ids);
        }

        /// <summary>
        /// Отправляет и проверяет выбранные документы в Честном знаке. Если идентификаторы не
        /// заданы, обрабатываются все ожидающие документы.
        /// </summary>
        public void SendSelectedDocuments(params Guid[] ids)
        {
            // Logs "all" for a null or empty selection, and the ids otherwise.
            var manualSendingId = ids == null || ids.Length == 0 ? "all" : string.Join(", ", ids);
            deps.Log.Value.Info($"Manual sending of Chestny znak documents started. Selected documents: [{manualSendingId}].");
            LogIfWaitingForExchangeInProgress("Manual sending of Chestny znak documents");

            // Created outside the pool task, so it can be read after Wait returns. The task sets
            // it as its AsyncLocal value, which flows into ProcessDocuments and every method it
            // awaits, while the background pass keeps its own empty value.
            var result = new ManualSendingResult();
            try
            {
                Task.Run(async () =>
                {
                    // The result collects the documents of this manual synchronization only,
                    // even if it runs in parallel with the background exchange
                    manualSendingResult.Value = result;
                    await SendSelectedDocumentsAsync(ids).ConfigureAwait(false);
                }).Wait();

                // Counts distinct selected ids that never reached a Mark call. Example: ids A, A,
                // B with only B processed gives 1. No count is given when all documents were
                // selected.
                var notProcessedCount = ids == null || ids.Length == 0
                    ? string.Empty
                    : $", selected but not processed (not found, not in a state to send or check, or processing stopped): [{ids.Distinct().Count(id => !result.Processed.ContainsKey(id))}]";
                deps.Log.Value.Info($"Manual sending of Chestny znak documents finished. " +
                                    $"Documents processed: [{result.Processed.Count}], " +
                                    $"with errors: [{result.Failed.Count}], " +
                                    $"pending (created or not checked in Chestny znak yet, or waiting for the keg document): [{result.Pending.Count}]{notProcessedCount}.");
            }
            catch (AggregateException e)
            {
                // Logs the failure type, then rethrows the first inner exception so callers get
                // the original type.
                var ex = e.Flatten().InnerExceptions.FirstOrDefault() ?? e;
                deps.Log.Value.Info("Manual sending of Chestny znak documents failed (" + ex.GetType().Name + ").");
                throw ex;
            }
        }

        // documentId is the Id of KegTapAndAmountDocument
        private async Task DeleteSelectedDocumentAsync(Guid documentId)
        {
            // Deletes a keg document that has not been sent. It refuses when processing is
            // running, when the document is in another state, or when a tap holds the same
            // commodity mark.
            deps.Log.Value.Info($"Start delete Chestny znak document with ID [{documentId}].");

            // Rejects the delete instead of waiting behind a running pass. This rejection is
            // thrown before the try, so only the warning here logs it.
            if (semaphoreProcessDocuments.CurrentCount != 1)
            {
                deps.Log.Value.Warn($"Delete of Chestny znak document with ID [{documentId}] is rejected: Chestny znak documents processing is in progress.");
                throw new Exception(UIResources.CannotDeleteBecauseOfDocumentsAlreadySync);
            }

            // Held for the whole delete, so no pass can pick up the document while it is removed.
            await semaphoreProcessDocuments.WaitAsync().ConfigureAwait(false);
            try
            {
                var documentForDeleting = deps.KegTapAndAmountDbOperations.Value.GetAllDocuments().SingleOrDefault(d => d.Id == documentId);

                if (documentForDeleting == null)
                    throw new Exception(UIResources.DocumentNotFound);

                // Only CreateState can be deleted, because documents in any later state have
                // already been sent to Chestny znak.
                if (documentForDeleting.ChestnyZnakState != ChestnyZnakDocumentInfoState.CreateState)
                    throw new Exception($"{string.Format(UIResources.CannotDeleteDocumentInStatusFormat, documentForDeleting.ChestnyZnakState.GetUserString(), ChestnyZnakDocumentInfoState.CreateState.GetUserString())}");

                // A document whose commodity mark is on a tap cannot be deleted. The error names
                // that tap.
                var tapWithDocument = deps.KegTapAndAmountDbOperations.Value.GetAllKegTaps().FirstOrDefault(d => d.CommodityMark == documentForDeleting.CommodityMark);

                if (tapWithDocument != null)
                    throw new Exception($"{string.Format(UIResources.CannotDeleteDocumentOnTapFormat, tapWithDocument.Name)}");

                // The stored log state is removed along with the document, so the map does not
                // keep its id.
                deps.KegTapAndAmountDbOperations.Value.RemoveDocuments(new List<Guid> { documentForDeleting.Id });
                ResetDocumentState(documentForDeleting.Id);
                deps.Log.Value.Info($"Successful delete Chestny znak document with ID [{documentId}].");
            }
            catch (Exception e)
            {
                // Logs every failure inside the try, including the rule rejections, and rethrows
                // it to the caller.
                deps.Log.Value.Error($"Error while delete Chestny znak document with ID [{documentId}].", e);
                throw;
            }
            finally
            {
                semaphoreProcessDocuments.Release();
            }
        }

        /// <summary>
        /// Runs the delete on the thread pool, blocks until it ends, and rethrows the first inner
        /// exception.
        /// </summary>
        public void DeleteSelectedDocument(Guid documentId)
        {
            try
            {
                Task.Run(() => DeleteSelectedDocumentAsync(documentId)).Wait();
            }
            catch (AggregateException e)
            {
                throw e.Flatten().InnerExceptions.FirstOrDefault() ?? e;
            }
        }

        /// <summary>
        /// Returns null before the first write, an empty string when there is no current error, or
        /// the error text for that kind of document.
        /// </summary>
        public string GetCommonError(DocumentType documentType)
        {
            return commonErrorsDict[documentType];
        }

        public void Dispose()
        {
            // Cancelling first makes the sender loop and the per-document loops stop at their next
            // check, so the waits below can end early.
            cts?.Cancel();
            void WaitIgnoringErrors(Task task)
            {
                // A timed-out Wait returns false without throwing, and a faulted or cancelled task
                // throws AggregateException, which is ignored here. Each wait is limited to
                // DisposeWaitTimeout.
                try { task.Wait(DisposeWaitTimeout); } catch (AggregateException) { }
            }
            // Waits for the sender loop, which may itself be waiting for the running pass.
            WaitIgnoringErrors(sendingDocumentTask);
            // Read once, so the null check and the wait use the same task.
            var background = lastBackgroundProcessing;
            if (background != null)
                WaitIgnoringErrors(background);
            // When the last pass is still running after the timeout, the semaphore is left alone,
            // so that pass can still release it.
            if (background == null || background.IsCompleted) // the semaphore is disposed only when no background processing can still use it
                semaphoreProcessDocuments.Dispose();
        }
    }
}
