/*
 * Turns beer sales into write-off acts in EGAIS: keg documents whose Chestny Znak check has
 * reached a final state are either sent or cancelled, and packed bottle sales are sent on request.
 * A background loop repeats the keg check at a period read from config, and a manual call can run
 * it for chosen documents. The keg path and the packed path both take the same one-slot semaphore,
 * so their runs never overlap and the fields that remember the last error are changed by one run
 * at a time. Each run reads pending records, calls AddEgaisMarkEventForBeer once for the whole
 * batch, then writes a new send state back per record. On the keg path, a failure that repeats
 * with the same document set and the same exception text is kept out of the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Managers
{
    /// <summary>
    /// Менеджер создания EgaisMark для кег и бутылок пива проданных через готовое меню
    /// </summary>
    public class CreationBeerEgaisWriteOffActsManager : ICreationBeerEgaisWriteOffActsManager, IDisposable
    {
        /// <summary>
        /// Dependency holder; every service is reached through its Value at the point of use rather
        /// than captured in the constructor.
        /// </summary>
        private readonly ICreationBeerEgaisWriteOffActsManagerDependencies deps;
        /// <summary>
        /// The background check loop, or an already completed task when the loop is not started;
        /// Dispose waits on it.
        /// </summary>
        private readonly Task beerEgaisWriteOffActTask;

        /// <summary>
        /// A key of the failed document set - the re-attempt in the failure message is logged only when it changes
        /// </summary>
        private string lastFailedDocumentsKey;

        /// <summary>
        /// Text of the last failed operation for the same document set (exception type and message)
        /// </summary>
        private string lastFailureText;

        /// <summary>
        /// Whether the deferral state of documents when the default configuration is used has already been logged
        /// </summary>
        private bool isSkipForDefaultConfigLogged;

        /// <summary>
        /// Текст последней ошибки цикла фоновой задачи (повтор в лог не выводится до смены ошибки)
        /// </summary>
        private string lastLoopError;

        /// <summary>
        /// Текст последней ошибки чтения периода проверки (повтор в лог не выводится до смены ошибки)
        /// </summary>
        private string lastCheckPeriodReadError;

        /// <summary>
        /// One-slot gate shared by the keg check and the packed beer run, so a manual call waits
        /// for a running background check and the reverse.
        /// </summary>
        private readonly SemaphoreSlim semaphoreProcessEgaisBeer = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Cancelled only by Dispose; it stops both the loop condition and the delays between
        /// checks.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Создание менеджера создания EgaisMark для проданных через готовое меню кег и бутылок
        /// </summary>
        /// <param name="deps">Вспомогательные зависимости для создания EgaisMark</param>
        public CreationBeerEgaisWriteOffActsManager(ICreationBeerEgaisWriteOffActsManagerDependencies deps)
            : this(deps, true)
        {
        }

        /// <summary>
        /// Создание менеджера создания EgaisMark для проданных через готовое меню кег и бутылок
        /// Конструктор для тестов: при startCheckTask == false фоновая задача не запускается,
        /// проверки вызываются напрямую
        /// </summary>
        /// <param name="deps">Вспомогательные зависимости для создания EgaisMark</param>
        /// <param name="startCheckTask">Запускать ли фоновый цикл проверок</param>
        internal CreationBeerEgaisWriteOffActsManager(ICreationBeerEgaisWriteOffActsManagerDependencies deps, bool startCheckTask)
        {
            // Stored before the loop starts, because the loop's first check reads deps at once.
            this.deps = deps;
            // With the flag off, a completed task is stored so that Dispose can wait on and
            // dispose it the same way as a real loop.
            this.beerEgaisWriteOffActTask = startCheckTask
                ? Task.Run(CreationBeerEgaisWriteOffActMethod, cts.Token)
                : Task.FromResult(true);
        }

        private async Task CreationBeerEgaisWriteOffActMethod()
        {
            // The loop ends only through cancellation: every other exception is caught below and
            // the loop goes on to the next check.
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    // Runs over all pending documents, because no ids are passed, and never as a
                    // manual check, so the repeated-attempt log suppression applies.
                    await CheckBeerDocumentStatesAndCreateBeerEgaisWriteOffActs();
                    // A check that succeeds after a logged loop error clears that error and logs
                    // the recovery once.
                    if (lastLoopError != null)
                    {
                        lastLoopError = null;
                        deps.Log.Value.Info("Beer write off acts check task restored after error.");
                    }

                    // The period is read again on every pass, so a config change takes effect
                    // after the current wait ends.
                    await Task.Delay(GetCheckPeriod(), cts.Token);
                }
                catch (OperationCanceledException ex) when (cts.IsCancellationRequested)
                {
                    // This branch runs only when the delay ended because of Dispose. The while
                    // condition then ends the loop. An OperationCanceledException raised without
                    // cancellation goes to the general branch instead.
                    deps.Log.Value.Info($"{nameof(beerEgaisWriteOffActTask)} cancelled. {ex}");
                }
                catch (Exception ex)
                {
                    // Only the message is compared, so the same failure on every pass is logged
                    // once. For example, messages A, A, B produce two log entries: the first A and
                    // then B.
                    if (ex.Message != lastLoopError)
                    {
                        lastLoopError = ex.Message;
                        deps.Log.Value.Error("Exception occurred in beer write off acts check task. The same error is not repeated in the log until it changes.", ex);
                    }

                    // Waits a full period after an error as well, so a failing check does not
                    // spin. Cancellation here is swallowed, and the loop condition then stops the
                    // loop.
                    await DelayAfterErrorAsync(GetCheckPeriod());
                }
            }
        }

        /// <summary>
        /// Период проверки отправки актов списания кегового пива (при ошибке чтения настроек — 60 минут)
        /// </summary>
        internal TimeSpan GetCheckPeriod()
        {
            try
            {
                // The configured value is taken as minutes.
                var period = TimeSpan.FromMinutes(deps.ConfigService.Value.GetConfig().GetTimeoutMinutesSendKegBeerEgaisWriteOffActsSync());
                // A successful read after a logged read error clears that error and logs the
                // recovery once.
                if (lastCheckPeriodReadError != null)
                {
                    lastCheckPeriodReadError = null;
                    deps.Log.Value.Info("Config for beer write off check period is read again.");
                }

                return period;
            }
            catch (Exception ex)
            {
                // Deduplicated by message text, like the loop error. GetCheckPeriod is called on
                // every pass, so without this check a broken config would add a warning each
                // period.
                if (ex.Message != lastCheckPeriodReadError)
                {
                    lastCheckPeriodReadError = ex.Message;
                    deps.Log.Value.Warn($"Could not read config for beer write off check period, using [{TimeSpan.FromMinutes(Config.DefaultTimeoutMinutesSendKegBeerEgaisWriteOffActsSync).TotalMinutes}] minutes (the same error is not repeated in the log): {ex.Message}");
                }

                // Falls back to the default period, so a config that cannot be read still gives a
                // finite wait instead of stopping the loop.
                return TimeSpan.FromMinutes(Config.DefaultTimeoutMinutesSendKegBeerEgaisWriteOffActsSync);
            }
        }

        private async Task DelayAfterErrorAsync(TimeSpan delay)
        {
            try
            {
                // Used only after an error. Unlike the normal delay, cancellation does not
                // propagate from here, because the caller is already inside a catch block.
                await Task.Delay(delay, cts.Token);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Ручная проверка выбранных (или всех, если не заданы) документов кегового пива
        /// Честного знака для списания в ЕГАИС
        /// </summary>
        public void CheckForEgaisSelectedDraughtBeerDocuments(params Guid[] ids)
        {
            // A null or empty array means every pending document, matching the filter in the check
            // method.
            string idsText = ids == null || ids.Length == 0 ? "all" : string.Join(", ", ids);
            deps.Log.Value.Info($"Manual check chestny znak documents for write off in egais started. Selected documents: [{idsText}].");
            try
            {
                // Blocks the caller until the shared semaphore is free and the whole check has
                // finished. Passing true always logs the skip, empty and start messages and turns
                // off repeated-attempt suppression.
                CheckBeerDocumentStatesAndCreateBeerEgaisWriteOffActs(ids, true).Wait();
                deps.Log.Value.Info("Manual check chestny znak documents for write off in egais finished.");
            }
            catch (AggregateException ex)
            {
                // Unwraps the AggregateException from Wait and rethrows its first inner exception
                // with the original stack, so the caller sees the real exception type. Only the
                // type name is logged here.
                var inner = (ex.Flatten().InnerExceptions.FirstOrDefault() ?? ex);
                deps.Log.Value.Info($"Manual check chestny znak documents for write off in egais failed ({inner.GetType().Name}).");
                ExceptionDispatchInfo.Capture(inner).Throw();
                throw;
            }
        }

        /// <summary>
        /// Создание актов на списание пива в ЕГАИС:
        /// отмена документов с неуспешной проверкой
        /// и отправка документов с успешной проверкой
        /// </summary>
        internal async Task CheckBeerDocumentStatesAndCreateBeerEgaisWriteOffActs(
            IReadOnlyCollection<Guid> documentsIdsForCheck = null,
            bool isManualCheck = false)
        {
            // Held for the whole run, including the database writes and the EGAIS call, and
            // released in finally even when the run fails.
            await semaphoreProcessEgaisBeer.WaitAsync().ConfigureAwait(false);
            try
            {
                // While default settings are in use instead of the file, nothing is cancelled or
                // sent. Without this check, a default value of the send flag could cancel real
                // documents.
                if (deps.ConfigService.Value.IsUsingDefaultInsteadOfFile())
                {
                    // The skip warning is written once per stretch of default-config passes by the
                    // loop, and on every manual check.
                    if (isManualCheck || !isSkipForDefaultConfigLogged)
                    {
                        isSkipForDefaultConfigLogged = true;
                        deps.Log.Value.Warn("Keg beer write off acts check is skipped: the config file was not read, default settings are in effect. Documents are not cancelled or sent until settings are read from the file.");
                    }

                    return;
                }

                // The flag doubles as a marker that a skip was logged, so the first pass after the
                // config file is read logs the resume once.
                if (isSkipForDefaultConfigLogged)
                {
                    isSkipForDefaultConfigLogged = false;
                    deps.Log.Value.Info("Keg beer write off acts check is resumed: settings are read from the config file.");
                }

                // Only documents whose EGAIS send state still requires sending are taken. Those
                // already completed or cancelled drop out here.
                var documents = deps.KegTapAndAmountDbOperations.Value.GetAllDocuments()
                    .Where(x => x.EgaisSendState.IsRequiredToSend());

                // With ids given, only pending documents with those ids are kept. An id that is
                // unknown or already processed is ignored without a message.
                var documentsForCheck = documentsIdsForCheck == null || !documentsIdsForCheck.Any()
                    ? documents.ToList()
                    : documents.Where(d => documentsIdsForCheck.Contains(d.Id)).ToList();

                // With sending turned off, every selected pending document is cancelled, whatever
                // its Chestny Znak state, including documents still waiting for their check.
                if (!deps.ConfigService.Value.GetConfig().IsSendKegBeerEgaisWriteOffActs)
                {
                    if (documentsForCheck.Any())
                    {
                        deps.Log.Value.Info($"Sending keg beer write off acts to egais is off, documents will be cancelled. Documents count: {documentsForCheck.Count}.");
                    }
                    else if (isManualCheck)
                    {
                        deps.Log.Value.Info("Sending keg beer write off acts to egais is off, no documents to cancel.");
                    }

                    // isRepeatedAttempt is false here, so each cancelled document is logged.
                    ProcessChestnyZnakCheckNotOkDocuments(documentsForCheck, false);
                    return;
                }

                // Documents still waiting for a Chestny Znak result are left in their current
                // state and are picked up by a later pass.
                var allDocumentsToSend = documentsForCheck
                    .Where(x => x.ChestnyZnakState == ChestnyZnakDocumentInfoState.CheckOk
                        || x.ChestnyZnakState == ChestnyZnakDocumentInfoState.CheckNotOk)
                    .ToList();

                if (!allDocumentsToSend.Any())
                {
                    if (isManualCheck)
                    {
                        deps.Log.Value.Info($"No chestny znak documents with final check state (CheckOk/CheckNotOk) for write off in egais. Documents waiting for check in chestny znak: {documentsForCheck.Count}.");
                    }

                    return;
                }

                // The key covers both CheckOk and CheckNotOk documents. It is compared with the
                // key of the documents that failed last time, which IsRepeatedFailure stores.
                var documentsKey = GetDocumentsKey(allDocumentsToSend);
                // A pass counts as a repeat only when it is not manual and has exactly the same
                // document set as the last failure. For example, if A and B failed on the previous
                // pass and A and B are picked up again, the start line and the per-document logs
                // are suppressed.
                var isRepeatedAttempt = !isManualCheck && documentsKey == lastFailedDocumentsKey;
                if (!isRepeatedAttempt)
                {
                    deps.Log.Value.Info($"Start check chestny znak documents for write off in egais. Documents count: {allDocumentsToSend.Count}.");
                }

                // Cancelling CheckNotOk documents happens first and does not depend on the send
                // below succeeding. An exception during the cancel update stops the run before
                // anything is sent.
                ProcessChestnyZnakCheckNotOkDocuments(allDocumentsToSend.Where(x => x.ChestnyZnakState == ChestnyZnakDocumentInfoState.CheckNotOk).ToList(), isRepeatedAttempt);
                ProcessChestnyZnakCheckOkDocuments(allDocumentsToSend.Where(x => x.ChestnyZnakState == ChestnyZnakDocumentInfoState.CheckOk).ToList(), isRepeatedAttempt);
            }
            finally
            {
                semaphoreProcessEgaisBeer.Release();
            }
        }

        /// <summary>
        /// Ids are sorted before they are joined, so the same set gives the same key whatever order
        /// the database returns it in.
        /// </summary>
        private static string GetDocumentsKey(IEnumerable<IChestnyZnakDocumentInfoEntityItem> documents)
        {
            return string.Join(",", documents.Select(d => d.Id).OrderBy(id => id));
        }

        /// <summary>
        /// Повторилась ли при повторной попытке та же ошибка, что и в прошлый раз;
        /// запоминает набор документов с ошибкой и текст ошибки
        /// </summary>
        private bool IsRepeatedFailure(IEnumerable<IChestnyZnakDocumentInfoEntityItem> failedDocuments, Exception exception, bool isRepeatedAttempt)
        {
            // The full type name and the message together identify the failure. The same message
            // from a different exception type counts as a new error.
            var failureText = exception.GetType().FullName + ": " + exception.Message;
            // Only a repeated attempt can count as a repeated failure, so a first failure, or a
            // failure on a new document set, is always logged in full.
            var isRepeated = isRepeatedAttempt && failureText == lastFailureText;
            var documentsKey = GetDocumentsKey(failedDocuments.ToList());

            // Always overwritten, so the next pass is compared with this failure. For an
            // EgaisDataBeerException only the failed documents are stored, so the next pass over
            // just those documents counts as a repeat.
            lastFailedDocumentsKey = documentsKey;
            lastFailureText = failureText;

            return isRepeated;
        }

        private void LogRepeatedAttemptStart(int sendingDocumentsCount)
        {
            // Written in place of the start line that was suppressed, once the attempt is known to
            // have an outcome worth logging.
            deps.Log.Value.Info($"Start check chestny znak documents for write off in egais (repeated attempt after error). Sending documents count: {sendingDocumentsCount}.");
        }

        private void ProcessChestnyZnakCheckNotOkDocuments(List<IChestnyZnakDocumentInfoEntityItem> documents, bool isRepeatedAttempt = false)
        {
            // An empty list skips the database call entirely.
            if (!documents.Any())
            {
                return;
            }

            // No exception is caught here: a database failure goes up to the loop or to the manual
            // caller, and the documents stay pending.
            deps.KegTapAndAmountDbOperations.Value.UpdateKegDocumentEgaisSendState(documents.Select(d => d.Id).ToList(), EgaisSendState.CreationCancelledInEgais);

            if (!isRepeatedAttempt)
            {
                // On a repeated attempt these per-document lines were already logged on an earlier
                // pass, so they are skipped.
                documents.ForEach(d => deps.Log.Value.Info($"BeerEgaisWriteOffAct created cancelled for chestny znak document with id = {d.Id}, productId = {d.ProductId}, volume = {d.Volume}."));
            }
        }

        private void ProcessChestnyZnakCheckOkDocuments(List<IChestnyZnakDocumentInfoEntityItem> documents, bool isRepeatedAttempt = false)
        {
            if (!documents.Any())
            {
                return;
            }

            try
            {
                // On a repeated attempt this marker is left out, because the result may be the
                // same known failure.
                if (!isRepeatedAttempt)
                {
                    deps.Log.Value.Info("Before AddEgaisMarkEventForBeer.");
                }

                // One EGAIS call for the whole batch. Each document is sent as its product id and
                // volume, with the FsrarId from config, the local current time and the user
                // resolved from the plugin credentials.
                deps.PluginOperations.Value.AddEgaisMarkEventForBeer(
                    documents.Select(d => (d.ProductId, d.Volume)).ToList(),
                    deps.ConfigService.Value.GetConfig().FsrarId,
                    DateTime.Now,
                    deps.PluginOperations.Value.GetUser(deps.PluginOperations.Value.GetCredentials()));

                // При ошибке сохранения состояния возможна повторная попытка, поэтому Error
                try
                {
                    // An exception here is caught by the inner block, so the documents are not
                    // reset to DataBase, because the act already exists in EGAIS.
                    deps.KegTapAndAmountDbOperations.Value.UpdateKegDocumentEgaisSendState(
                            documents.Select(d => d.Id).ToList(),
                            EgaisSendState.CreationCompletedInEgais);
                }
                catch (Exception ex)
                {
                    deps.Log.Value.Error("BeerEgaisWriteOffAct is created in EGAIS, but its state is not saved in the plugin database: the act may be created again on the next check. Documents: [" + string.Join(", ", documents.Select(d => d.Id)) + "].", ex);
                    // Returns without clearing the failure memory and without the success logs,
                    // because the saved state does not match EGAIS.
                    return;
                }

                // The start line was suppressed for this repeated attempt, so it is written now
                // that the send has succeeded.
                if (isRepeatedAttempt)
                {
                    LogRepeatedAttemptStart(documents.Count);
                }

                documents.ForEach(d => deps.Log.Value.Info($"BeerEgaisWriteOffAct created successful for chestny znak document with id = {d.Id}, productId = {d.ProductId}, volume = {d.Volume}."));
                // Success clears the failure memory, so the next failure of any document set is
                // logged in full.
                lastFailedDocumentsKey = null;
                lastFailureText = null;
            }
            catch (EgaisDataBeerException ex)
            {
                var documentsWithErrors = new List<IChestnyZnakDocumentInfoEntityItem>();
                var successDocuments = new List<IChestnyZnakDocumentInfoEntityItem>();

                // Каждая запись данных об ошибке относится только к одному документу,
                // поэтому из нескольких документов с одним продуктом и объёмом ошибка относится
                // только к одному из них, а остальные считаются успешными
                var productsData = ex.ProductsData.ToList();
                // Newest documents first, so they take the error entries before older ones. For
                // example, with two documents for product P and volume 0.5 and one error entry for
                // P and 0.5, the newer document is marked failed and the older one is marked
                // successful.
                foreach (var documentToEgais in documents.OrderByDescending(d => d.ConnectDateTime))
                {
                    // A document matches an error entry only when both the product id and the
                    // volume are equal.
                    var foundProduct = productsData.FirstOrDefault(i => i.Item1 == documentToEgais.ProductId
                                                                        && i.Item2 == documentToEgais.Volume);
                    if (foundProduct != default((Guid, decimal?)))
                    {
                        documentsWithErrors.Add(documentToEgais);
                        // Each matched entry is removed, so one error entry marks exactly one
                        // document.
                        productsData.Remove(foundProduct);
                    }
                    else
                    {
                        successDocuments.Add(documentToEgais);
                    }
                }

                // Called before the state updates, so the failure memory holds the error documents
                // even if one of the updates below throws.
                var isRepeatedFailuresData = IsRepeatedFailure(documentsWithErrors, ex, isRepeatedAttempt);

                // При повторной попытке её начало логируется, если ошибка изменилась
                // или часть документов обработана успешно
                if (isRepeatedAttempt && (!isRepeatedFailuresData || successDocuments.Any()))
                {
                    // The start line is written when the error text changed, or when some
                    // documents did succeed, so that their success lines have context.
                    LogRepeatedAttemptStart(documents.Count);
                }

                // Документы без ошибки отмечаем как созданные в ЕГАИС
                deps.KegTapAndAmountDbOperations.Value.UpdateKegDocumentEgaisSendState(successDocuments.Select(d => d.Id).ToList(), EgaisSendState.CreationCompletedInEgais);

                successDocuments.ForEach(d => deps.Log.Value.Info($"BeerEgaisWriteOffAct created successful for chestny znak document with id = {d.Id}, productId = {d.ProductId}, volume = {d.Volume}."));

                // Документам с ошибкой возвращаем DataBase для повторной отправки
                deps.KegTapAndAmountDbOperations.Value.UpdateKegDocumentEgaisSendState(documentsWithErrors.Select(d => d.Id).ToList(), EgaisSendState.DataBase);

                // Same error on the same set: the states are already updated, so only the logging
                // is skipped.
                if (isRepeatedFailuresData)
                {
                    return;
                }

                deps.Log.Value.Error("BeerEgaisWriteOffAct created unsuccessful.", ex);
                documentsWithErrors.ForEach(d => deps.Log.Value.Error($"Chestny znak document with id = {d.Id}, productId = {d.ProductId}, volume = {d.Volume}."));
                // Points the reader to the suppression, because later identical failures of these
                // documents will not show in the log.
                deps.Log.Value.Info("These documents are sent again every check period; while the error is the same, it is not repeated in the log.");
            }
            catch (Exception ex)
            {
                // Any other failure, including one from config or user lookup before the send,
                // resets every document to DataBase so the whole batch is tried again next period.
                deps.KegTapAndAmountDbOperations.Value.UpdateKegDocumentEgaisSendState(documents.Select(d => d.Id).ToList(), EgaisSendState.DataBase);

                // Repeat detection here covers the whole batch. The same exception on the same set
                // returns with nothing logged.
                if (IsRepeatedFailure(documents, ex, isRepeatedAttempt))
                {
                    return;
                }

                if (isRepeatedAttempt)
                {
                    LogRepeatedAttemptStart(documents.Count);
                }

                // For EgaisDataException only the message is logged, without the stack trace.
                if (ex is EgaisDataException)
                {
                    deps.Log.Value.Error("BeerEgaisWriteOffAct created unsuccessful. Check existence of AlcCode by product id. EgaisDataException: " + ex.Message);
                }
                else
                {
                    deps.Log.Value.Error("BeerEgaisWriteOffAct created unsuccessful.", ex);
                }

                documents.ForEach(d => deps.Log.Value.Error($"Chestny znak document with id = {d.Id}, productId = {d.ProductId}, volume = {d.Volume}.", ex));
                deps.Log.Value.Info("These documents are sent again every check period; while the error is the same, it is not repeated in the log.");
            }
        }

        /// <summary>
        /// Создание актов на списание для бутылок пива проданных через готовое меню
        /// </summary>
        public void CreatePackedBeerEgaisWriteOffActs(params Guid[] salesIdsForCheck)
        {
            try
            {
                CreatePackedBeerEgaisWriteOffActsAsync(salesIdsForCheck).Wait();
            }
            catch (AggregateException ex)
            {
                // Rethrows the first inner exception so the caller sees the real exception type
                // instead of an AggregateException.
                throw ex.Flatten().InnerExceptions.FirstOrDefault() ?? ex;
            }
        }

        /// <summary>
        /// Создание актов на списание для бутылок пива проданных через готовое меню
        /// </summary>
        internal async Task CreatePackedBeerEgaisWriteOffActsAsync(IReadOnlyCollection<Guid> salesIdsForCheck)
        {
            // The same gate as the keg check, so a packed run waits for a running keg pass. This
            // path does not deduplicate its log output.
            await semaphoreProcessEgaisBeer.WaitAsync().ConfigureAwait(false);
            try
            {
                deps.Log.Value.Info("Start check packed beer for write off in egais.");

                // Pending packed sales, plus menu item product infos used to map a sold menu item
                // to its raw product.
                var packedBeerMarkSalesSendToEgais = deps.PackedBeerMarkSaleDbOperations.Value.GetPackedBeerMarkSalesSendToEgais();
                var packedBeerProducts = deps.KegTapAndAmountDbOperations.Value.GetPackedBeerAlcoholMenuItemProductInfos();

                // Ids that match no pending sale are dropped without a message. A null or empty
                // collection keeps every pending sale.
                if (salesIdsForCheck != null && salesIdsForCheck.Any())
                {
                    packedBeerMarkSalesSendToEgais = packedBeerMarkSalesSendToEgais
                        .Where(d => salesIdsForCheck.Contains(d.Id))
                        .ToList();
                }

                deps.Log.Value.Info($"Packed beer sales for write off in egais: {packedBeerMarkSalesSendToEgais.Count}.");

                if (!packedBeerMarkSalesSendToEgais.Any())
                {
                    deps.Log.Value.Info("No packed beer sales for write off in egais.");
                    return;
                }

                try
                {
                    deps.Log.Value.Info("Before AddEgaisMarkEventForBeer.");
                    // Each sale is sent as the raw product of its menu item when a mapping exists,
                    // otherwise as its own product id. Volume is always null for bottles.
                    deps.PluginOperations.Value.AddEgaisMarkEventForBeer(
                        packedBeerMarkSalesSendToEgais.Select(d => (packedBeerProducts.FirstOrDefault(p => p.MenuItemId == d.ProductId)?.RawProductId ?? d.ProductId, default(decimal?))).ToList(),
                        deps.ConfigService.Value.GetConfig().FsrarId,
                        DateTime.Now,
                        deps.PluginOperations.Value.GetUser(deps.PluginOperations.Value.GetCredentials()));

                    // Every sale in the batch is marked completed together after the single
                    // successful call.
                    deps.PackedBeerMarkSaleDbOperations.Value.UpdateBeerMarkSaleEgaisSendState(packedBeerMarkSalesSendToEgais.Select(d => d.Id).ToList(), EgaisSendState.CreationCompletedInEgais);
                    packedBeerMarkSalesSendToEgais.ForEach(d => deps.Log.Value.Info($"BeerEgaisWriteOffAct created successful for sale with id = {d.Id}, productId = {d.ProductId}."));
                }
                catch (EgaisDataBeerException ex)
                {
                    var salesWithErrors = new List<IPackedBeerMarkSaleEntityItem>();
                    var successSales = new List<IPackedBeerMarkSaleEntityItem>();

                    var productsData = ex.ProductsData.ToList();
                    // Newest sales by SaleDateTime claim error entries first. Each entry is
                    // removed after a match, so it fails at most one sale.
                    foreach (var saleToSend in packedBeerMarkSalesSendToEgais.OrderByDescending(d => d.SaleDateTime))
                    {
                        // The id is mapped the same way as in the send above, so it can be
                        // compared with what EGAIS reported.
                        var sentProductId = packedBeerProducts.FirstOrDefault(p => p.MenuItemId == saleToSend.ProductId)?.RawProductId ?? saleToSend.ProductId;
                        // Only the product id is compared, because bottles were sent without a
                        // volume.
                        var foundProduct = productsData.FirstOrDefault(i => i.Item1 == sentProductId);
                        if (foundProduct != default((Guid, decimal?)))
                        {
                            salesWithErrors.Add(saleToSend);
                            productsData.Remove(foundProduct);
                        }
                        else
                        {
                            successSales.Add(saleToSend);
                        }
                    }

                    deps.PackedBeerMarkSaleDbOperations.Value.UpdateBeerMarkSaleEgaisSendState(successSales.Select(d => d.Id).ToList(), EgaisSendState.CreationCompletedInEgais);
                    successSales.ForEach(d => deps.Log.Value.Info($"BeerEgaisWriteOffAct created successful for sale with id = {d.Id}, productId = {d.ProductId}."));

                    // Failed sales go back to DataBase, so the next packed run sends them again.
                    deps.PackedBeerMarkSaleDbOperations.Value.UpdateBeerMarkSaleEgaisSendState(salesWithErrors.Select(d => d.Id).ToList(), EgaisSendState.DataBase);

                    deps.Log.Value.Error("BeerEgaisWriteOffAct created unsuccessful.", ex);
                    salesWithErrors.ForEach(d => deps.Log.Value.Error($"Sale with id = {d.Id}, productId = {d.ProductId}."));
                }
                catch (Exception ex)
                {
                    // Any other failure resets the whole batch to DataBase.
                    deps.PackedBeerMarkSaleDbOperations.Value.UpdateBeerMarkSaleEgaisSendState(packedBeerMarkSalesSendToEgais.Select(d => d.Id).ToList(), EgaisSendState.DataBase);

                    // For EgaisDataException only the message is logged, without the stack trace.
                    if (ex is EgaisDataException)
                    {
                        deps.Log.Value.Error("BeerEgaisWriteOffAct created unsuccessful. Check existence of AlcCode by product id. EgaisDataException: " + ex.Message);
                    }
                    else
                    {
                        deps.Log.Value.Error("BeerEgaisWriteOffAct created unsuccessful.", ex);
                    }

                    packedBeerMarkSalesSendToEgais.ForEach(d => deps.Log.Value.Error($"Sale with id = {d.Id}, productId = {d.ProductId}.", ex));
                }
            }
            finally
            {
                semaphoreProcessEgaisBeer.Release();
            }
        }

        /// <summary>
        /// Освобождение ресурсов менеджера
        /// </summary>
        public void Dispose()
        {
            // Cancellation ends the loop's current delay and stops the loop at its next condition
            // check.
            cts?.Cancel();
            try
            {
                // Waits for the loop to finish its current pass before the semaphore it uses is
                // disposed. With no loop started, the stored task is already complete.
                beerEgaisWriteOffActTask.Wait();
            }
            catch (AggregateException)
            {
            }

            beerEgaisWriteOffActTask.Dispose();
            // Disposed last, after the loop has stopped.
            semaphoreProcessEgaisBeer.Dispose();
        }
    }
}
