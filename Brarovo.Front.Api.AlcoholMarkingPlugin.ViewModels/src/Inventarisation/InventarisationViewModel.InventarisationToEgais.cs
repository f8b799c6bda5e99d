/*
 * Runs the inventarisation window's send-to-EGAIS flow and a separate routine that submits
 * cocktail volumes by excise stamp. DoInventarisation asks for confirmation.
 * ProceedInventarisation then checks the draft lock, unconfirmed write-offs and draft ids.
 * SendInventarisationToEgais inventarises each listed product, removes the successful ones, saves
 * or clears the draft and reports results grouped by BuildInventarisationResultMessage.
 * InitializeInventarisationLock and OnInventarisationLockAcquired take the draft lock when the
 * window opens and restore the draft, while AddCocktailVolumesIntoQueue sends stamp volumes in one
 * call or in paced batches and reports which stamps were handled. The methods share
 * InventariseProducts, PopupContent, lockOwnerTerminalId, isLockLost and isSendingToEgais.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;
using Brarovo.Front.Api.Attributes.JetBrains;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Environment = System.Environment;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation
{
    public sealed partial class InventarisationViewModel : WindowViewModelBase<IInventarisationViewModel>, IInventarisationViewModel
    {
        // ReSharper disable once UnusedMember.Global
        internal void AddCocktailVolumesIntoQueue(List<(string ExciseStamp, int? Volume)> strongAlcoholProducts, IRestaurantSection restaurantSection,
            DateTime chequeDateTime, out HashSet<string> processedStamps)
        {
            // Config, user and FSRAR id are read on every call, including each recursive per-batch
            // call made below.
            var config = deps.ConfigService.Value.GetConfig();
            var user = deps.PluginOperations.Value.GetUser(deps.PluginOperations.Value.GetCredentials());
            var fsrarId = config.FsrarId;
            // Starts empty so that stamps can be merged in batch by batch in the batched branch.
            processedStamps = new HashSet<string>();

            try
            {
                deps.Log.Value.Info("Start sending cocktails to server.");

                // Lists no longer than the batch size are sent in one call; longer lists are split
                // and each chunk is passed back into this same method.
                var batchSize = config.GetCocktailsToServerBatchSize();
                var timeoutSec = config.GetCocktailsToServerBatchTimeout();

                if (strongAlcoholProducts.Count > batchSize)
                {
                    deps.Log.Value.Info($"Cocktails volumes count: {strongAlcoholProducts.Count} is greater than batch size: {batchSize}. Sending synchronously with timeout: {timeoutSec}");
                    var accumulatedBadStamps = new List<string>();
                    var accumulatedEmptyStamps = new List<string>();
                    var accumulatedAlcCodeMismatchStamps = new List<string>();
                    var accumulatedFsrarMismatches = new List<(string ExciseStamp, string FsrarId)>();
                    bool hasErrors = false;

                    // Each chunk has at most batchSize items, so the recursive call always takes
                    // the single-call branch. Example with 25 items and batchSize 10: chunks of
                    // 10, 10 and 5.
                    for (var i = 0; i < strongAlcoholProducts.Count; i += batchSize)
                    {
                        var batch = strongAlcoholProducts.GetRange(i, Math.Min(batchSize, strongAlcoholProducts.Count - i));
                        // True while items remain after this chunk. In the 25/10 example it is
                        // true for the chunks at 0 and 10 (10 != 25, 10 != 15) and false for the
                        // chunk at 20 (5 == 5), so there is no pause after the last chunk.
                        var isNotLastBatch = batch.Count != (strongAlcoholProducts.Count - i);

                        deps.Log.Value.Info($"Processing batch size: {batch.Count}, of {strongAlcoholProducts.Count - i}.");

                        try
                        {
                            // The recursive call logs and rethrows its own EgaisDataException, so
                            // a failed chunk is handled by the catch below and the loop goes on to
                            // the next chunk.
                            AddCocktailVolumesIntoQueue(batch, restaurantSection, chequeDateTime, out var batchProcessed);
                            processedStamps.UnionWith(batchProcessed);
                            deps.Log.Value.Info($"Batch sent successfully. Count: {batch.Count}, sent date: {chequeDateTime}");
                        }
                        catch (EgaisDataException pex)
                        {
                            // A data error in one chunk does not stop later chunks; it only marks
                            // the run as failed so that a combined exception is thrown after the
                            // loop.
                            hasErrors = true;
                            // Collects every rejected stamp of this chunk from all four categories
                            // so that they can be disabled in the front and left out of the
                            // processed set.
                            var invalidStamps = new List<string>();

                            if (pex.ExciseStamps != null)
                            {
                                accumulatedBadStamps.AddRange(pex.ExciseStamps);
                                invalidStamps.AddRange(pex.ExciseStamps);
                            }

                            if (pex.ExciseStampsEmptyVolumes != null)
                            {
                                accumulatedEmptyStamps.AddRange(pex.ExciseStampsEmptyVolumes);
                                invalidStamps.AddRange(pex.ExciseStampsEmptyVolumes);
                            }

                            if (pex.ExciseStampsAlcCodes != null)
                            {
                                accumulatedAlcCodeMismatchStamps.AddRange(pex.ExciseStampsAlcCodes);
                                invalidStamps.AddRange(pex.ExciseStampsAlcCodes);
                            }

                            if (pex.ExciseStampsUnequalFsrarIds != null)
                            {
                                accumulatedFsrarMismatches.AddRange(pex.ExciseStampsUnequalFsrarIds);
                                // FSRAR mismatches arrive as (stamp, id) pairs; only the stamp
                                // part is used for disabling and filtering.
                                invalidStamps.AddRange(pex.ExciseStampsUnequalFsrarIds.Select(x => x.exciseStamp));
                            }

                            if (invalidStamps.Any())
                            {
                                deps.Log.Value.Info("By EgaisDataException setting IsActiveInFront: False for " + string.Join(", ", invalidStamps));
                                // Rejected stamps are set inactive in the front right away, per
                                // chunk, rather than once at the end.
                                deps.OpenForBottlingDbOperations.Value
                                    .UpdateExciseStampsAvailabilityInFront(invalidStamps, false);
                            }

                            // Accepted stamps of a failed chunk still count as processed, as the
                            // chunk is treated as sent apart from its rejected stamps.
                            processedStamps.UnionWith(batch.Where(x => !invalidStamps.Contains(x.ExciseStamp)).Select(x => x.ExciseStamp));
                        }
                        catch (Exception ex)
                        {
                            deps.Log.Value.Error($"Unexpected critical error in background batch: {ex.Message}", ex);
                            // Any non-data exception aborts the remaining chunks. It is not caught
                            // by the outer handler, which only takes EgaisDataException.
                            throw;
                        }

                        if (isNotLastBatch)
                        {
                            // Blocks the calling thread between chunks for the configured number
                            // of seconds.
                            Thread.Sleep(TimeSpan.FromSeconds(timeoutSec));
                        }
                    }

                    if (hasErrors)
                    {
                        var errorMessage = "Errors occurred in some batches while sending cocktail volumes";

                        // Empty categories become null, so the combined exception carries data
                        // only for the categories that actually failed.
                        var combinedStamps = accumulatedBadStamps.Any() ? accumulatedBadStamps.ToArray() : null;

                        var combinedEmptyStamps = accumulatedEmptyStamps.Any() ? accumulatedEmptyStamps.ToArray() : null;

                        var combinedAlcCodes = accumulatedAlcCodeMismatchStamps.Any() ? accumulatedAlcCodeMismatchStamps.ToArray() : null;

                        var combinedFsrarMismatches = accumulatedFsrarMismatches.Any() ? accumulatedFsrarMismatches.ToArray() : null;

                        // The argument order is stamps, alc-code mismatches, empty volumes, then
                        // FSRAR mismatches. This exception is caught by the handler at the end of
                        // this same method.
                        throw new EgaisDataException(errorMessage, combinedStamps, combinedAlcCodes, combinedEmptyStamps, combinedFsrarMismatches);
                    }
                }
                else
                {
                    // Если объем меньше или равен batchSize, отправляем сразу одной пачкой
                    deps.PluginOperations.Value.AddEgaisMarkEventForCocktailsVolume(strongAlcoholProducts, fsrarId,
                        chequeDateTime, user, restaurantSection);
                    // After a successful single call, every stamp in the list counts as processed.
                    processedStamps = new HashSet<string>(strongAlcoholProducts.Select(x => x.ExciseStamp));
                    deps.Log.Value.Info("Successfully added volumes into cocktails.");
                    foreach (var strongAlcoholProduct in strongAlcoholProducts)
                    {
                        deps.Log.Value.Info($"Excise stamp: {strongAlcoholProduct.ExciseStamp}, volume: {strongAlcoholProduct.Volume}, " +
                                      $"fsrarId: {fsrarId}, chequeDate: {chequeDateTime}, user: {user.Name}, section: {restaurantSection?.Name}");
                    }
                }
            }
            catch (EgaisDataException ex)
            {
                // Set for not-found stamps, zero volumes and FSRAR mismatches. Alc-code mismatches
                // alone do not set it, so they end up in the general error log below.
                var hasVitalException = false;
                if (ex.ExciseStamps != null && ex.ExciseStamps.Any())
                {
                    deps.Log.Value.Error("Excise stamps not found while processing AddEgaisMarkEventForCocktailsVolume.",
                        ex);
                    hasVitalException = true;
                }

                if (ex.ExciseStampsEmptyVolumes != null && ex.ExciseStampsEmptyVolumes.Any())
                {
                    deps.Log.Value.Error("Excise stamps volume is 0 in braratroFront while processing " +
                                         $"AddEgaisMarkEventForCocktailsVolume.",
                        ex);
                    hasVitalException = true;
                }
                if (ex.ExciseStampsUnequalFsrarIds != null && ex.ExciseStampsUnequalFsrarIds.Any())
                {
                    deps.Log.Value.Error($"Excise stamps unequal fsrarId: '{string.Join(",", ex.ExciseStampsUnequalFsrarIds.Select(x => x.fsrarId).Distinct())}' " +
                                         $"in braratroFront while processing AddEgaisMarkEventForCocktailsVolume.", ex);
                    hasVitalException = true;
                }
                if (!hasVitalException)
                {
                    // Prefers the inner exception's message. The combined exception from the batch
                    // loop has no inner exception, so its own message is logged.
                    deps.Log.Value.Error($"Error while processing AddEgaisMarkEventForCocktailsVolume: " +
                               $"{(string.IsNullOrEmpty(ex.InnerException?.Message) ? ex.Message : ex.InnerException.Message)}",
                        ex);
                }

                var invalidStamps = new HashSet<string>();
                if (ex.ExciseStamps != null) invalidStamps.UnionWith(ex.ExciseStamps);
                if (ex.ExciseStampsEmptyVolumes != null) invalidStamps.UnionWith(ex.ExciseStampsEmptyVolumes);
                if (ex.ExciseStampsAlcCodes != null) invalidStamps.UnionWith(ex.ExciseStampsAlcCodes);
                if (ex.ExciseStampsUnequalFsrarIds != null) invalidStamps.UnionWith(ex.ExciseStampsUnequalFsrarIds.Select(x => x.exciseStamp));
                // Rebuilds the processed set from the whole input minus every rejected stamp. In
                // the batched branch this replaces the set merged per chunk, and the exception is
                // rethrown with processedStamps already assigned.
                processedStamps = new HashSet<string>(strongAlcoholProducts.Where(x => !invalidStamps.Contains(x.ExciseStamp)).Select(x => x.ExciseStamp));

                throw;
            }
        }

        internal void DoInventarisation()
        {
            PluginButtonPressLogger.LogPressedButton(UIResources.DoInventarisation);

            var currentProducts = productAvailability.GetAvailableProducts();
            // Products that became unavailable since scanning are handled first; the confirmation
            // is not shown in that case.
            var unavailableProducts = GetNewlyUnavailableProducts(currentProducts);

            if (unavailableProducts.Any())
            {
                AskAboutUnavailableProductsBeforeInventarisation(unavailableProducts);
                return;
            }

            try
            {
                // The YesNo popup's callback decides what happens next: yes sends to EGAIS, cancel
                // resets the scanned list.
                PopupContent =
                    new YesNoMessageViewModel(UIResources.Approving, UIResources.ContinueInventarisation, (yes) =>
                    {
                        deps.Log.Value.Info($"Selected {(yes ? "yes" : "cancel")}");
                        if (yes)
                        {
                            ProceedInventarisation();
                        }
                        else
                        {
                            ResetScanned();
                        }
                    }, UIResources.Approve, UIResources.Cancel, false);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while executing '{UIResources.DoInventarisation}'", e);
            }
        }


        private void ProceedInventarisation()
        {
            // Guards run in a fixed order: lock ownership first, then unconfirmed write-offs, then
            // an empty list, then reading draft product ids. Each guard ends the attempt without
            // sending anything.
            if (!EnsureInventarisationLockOwned())
            {
                deps.Log.Value.Warn($"Inventarisation is not sent to EGAIS: terminal '{lockOwnerTerminalId}' could not confirm the inventarisation draft lock. " +
                                    $"Products in the list: {InventariseProducts.Count}.");
                return;
            }

            // A non-null outcome means the check of earlier unconfirmed write-offs produced a
            // draft-write result. It is passed on as a draft write, and only a Failed result gets
            // the error popup.
            var writeOffOutcome = ResolveUnconfirmedWriteOffsBeforeDraftWrite("sending the inventarisation to EGAIS");
            if (writeOffOutcome != null)
            {
                deps.Log.Value.Warn("Inventarisation is not sent to EGAIS: unconfirmed write-offs of previous attempts are not checked yet.");
                OnDraftWritten(writeOffOutcome.Value);
                if (writeOffOutcome.Value.Result == DraftWriteResult.Failed)
                {
                    PopupContent = new OkMessageViewModel(UIResources.Error, UIResources.InventarisationLockCheckFailed, ResetScanned);
                }
                return;
            }

            // The write-off check can leave the list empty, in which case only the write-off
            // result, if any, is shown.
            if (!InventariseProducts.Any())
            {
                deps.Log.Value.Info("Inventarisation is not sent to EGAIS: the product list is empty after checking unconfirmed write-offs.");
                ShowUnconfirmedWriteOffResultIfAny();
                return;
            }

            if (!ReadDraftProductIdsBeforeSending())
            {
                return;
            }

            deps.Log.Value.Info($"Inventarisation draft lock confirmed by terminal '{lockOwnerTerminalId}'. Sending {InventariseProducts.Count} product(s) to EGAIS.");
            // The flag is held only while sending, and the finally block clears it even when
            // sending throws.
            isSendingToEgais = true;
            try
            {
                SendInventarisationToEgais();
            }
            finally
            {
                isSendingToEgais = false;
            }
        }

        private void SendInventarisationToEgais()
        {
            // Result rows, one per distinct message text; later products with an identical message
            // are not added.
            var productMessages = new List<(string ProductName, string Message, bool IsSuccess, bool IsWrongProduct)>();
            var inventarisedProducts = new List<IInventariseProduct>();
            foreach (var inventariseProduct in InventariseProducts)
            {
                string message;
                deps.Log.Value.Info($"Inventarising product: '{inventariseProduct.Name}' with bottles count: '{inventariseProduct.BottleVolumes.Count}'," +
                              $" totalVolume: '{inventariseProduct.TotalVolume}'");
                bool isSuccesses, isWrongProduct;
                try
                {
                    // Each product is sent with its total volume converted to decimal and
                    // identified by id and name. The out values decide whether it is removed from
                    // the list and how it is reported.
                    Inventarise((decimal)inventariseProduct.TotalVolume, new Tuple<Guid, string>(inventariseProduct.Id, inventariseProduct.Name), out message,
                        out isSuccesses, out isWrongProduct);
                }
                catch (Exception fatalEx)
                {
                    deps.Log.Value.Error($"Fatal error while inventarising product '{inventariseProduct.Name}'.", fatalEx);
                    // On a fatal error the loop stops. Products already inventarised are removed,
                    // and the failed product and all later ones stay in the list.
                    RemoveInventarisedProductsFromList(inventarisedProducts);
                    IsShowInventariseProducts = InventariseProducts.Any();
                    // When the failing product's write-off is still unconfirmed, the draft is
                    // saved and only the write-off result is shown; the fatal popup is not used.
                    if (unconfirmedWriteOffs.Contains(inventariseProduct.Id))
                    {
                        deps.Log.Value.Warn($"The write-off of product '{inventariseProduct.Name}' is not confirmed by the main terminal. " +
                                            $"Checking it by the draft before saving the remaining {InventariseProducts.Count} product(s).");
                        SaveDraft();
                        ShowUnconfirmedWriteOffResultIfAny();
                        return;
                    }
                    deps.Log.Value.Info($"Fatal error: saving the remaining {InventariseProducts.Count} product(s) into the draft.");
                    var fatalErrorPopup = new OkMessageViewModel(UIResources.Error,
                        string.Format(UIResources.FatalErrorWhileInventarisingProduct, inventariseProduct.Name),
                        () => { PopupContent = null; });
                    // SaveDraft runs before isLockLost is read. If the save fails while the lock
                    // is still held and the main terminal is unreachable, the popup is kept until
                    // the connection returns; if the lock is lost, no fatal popup is shown.
                    if (!SaveDraft() || isLockLost)
                    {
                        if (isMainTerminalUnavailable && !isLockLost)
                        {
                            popupBeforeMainTerminalConnectionLost = fatalErrorPopup;
                            deps.Log.Value.Warn($"The fatal error message for product '{inventariseProduct.Name}' is postponed: " +
                                                $"no connection to the main terminal. It is shown after the connection is restored.");
                            return;
                        }
                        deps.Log.Value.Warn($"The fatal error message for product '{inventariseProduct.Name}' is not shown: " +
                                            $"the inventarisation draft lock is lost, the lock lost message is shown instead.");
                        return;
                    }
                    // Closing this popup only clears the popup, so the window stays open with the
                    // remaining products.
                    PopupContent = fatalErrorPopup;
                    ShowUnconfirmedWriteOffResultIfAny();
                    return;
                }

                if (isSuccesses)
                {
                    inventarisedProducts.Add(inventariseProduct);
                }

                // Deduplicates on exact message text, so two products with the same text are
                // reported under the first product's name.
                if (!productMessages.Any(x => x.Message == message))
                {
                    productMessages.Add((inventariseProduct.Name, message, isSuccesses, isWrongProduct));
                }
            }

            // Successful products leave the list, and the product panel is shown only if something
            // remains.
            RemoveInventarisedProductsFromList(inventarisedProducts);
            IsShowInventariseProducts = InventariseProducts.Any();

            // With the lock lost, nothing is saved or shown, because another terminal may now own
            // the draft.
            if (isLockLost)
            {
                deps.Log.Value.Warn($"Inventarisation results are not shown and the remaining {InventariseProducts.Count} product(s) are not saved: " +
                                    $"the inventarisation draft lock was lost during the inventarisation.");
                return;
            }

            // The remainder is saved for a later attempt; when nothing remains, the stored draft
            // snapshot is cleared instead.
            if (InventariseProducts.Any())
            {
                deps.Log.Value.Info($"Partial inventarisation finished: {InventariseProducts.Count} product(s) left. Saving the remainder into the draft.");
                SaveDraft();
            }
            else
            {
                deps.Log.Value.Info("Full inventarisation finished: no products left. Clearing the draft snapshot.");
                ClearDraftSnapshot();
            }

            // Checked again because losing the lock can also happen while saving the draft just
            // above.
            if (isLockLost)
            {
                deps.Log.Value.Warn("Inventarisation results are not shown: the inventarisation draft lock was lost while saving the draft after the inventarisation. " +
                                    "All products were already processed in EGAIS.");
                return;
            }

            deps.Log.Value.Info($"Inventarisation finished: {inventarisedProducts.Count} product(s) inventarised, " +
                                $"{InventariseProducts.Count} product(s) left in the list.");

            // The write-off result and the connection-lost popup are handled after the results
            // popup, in that order.
            ShowMessage(productMessages);
            ShowUnconfirmedWriteOffResultIfAny();
            KeepMainTerminalConnectionLostPopupOnTop("the inventarisation results");
        }

        internal void ShowMessage(List<(string ProductName, string Message, bool IsSuccess, bool IsWrongProduct)> productMessages)
        {
            (string combinedMessage, bool hasError) = BuildInventarisationResultMessage(productMessages);

            // The error popup only closes itself. The success popup closes the whole window
            // through DisposeAndClose.
            if (hasError)
            {
                PopupContent = new OkMessageViewModel(UIResources.Error, combinedMessage, () => { PopupContent = null; });
            }
            else
            {
                PopupContent = new OkMessageViewModel(null, combinedMessage, DisposeAndClose);
            }
        }

        private static (string Message, bool IsError) BuildInventarisationResultMessage(
            List<(string ProductName, string Message, bool IsSuccess, bool IsWrongProduct)> productMessages)
        {
            // Wrong products are reported only in one summary line and are kept out of the grouped
            // messages.
            var wrongProducts = productMessages
                .Where(x => x.IsWrongProduct)
                .Select(x => x.ProductName)
                .ToList();

            // Messages that differ only in their bracketed product name are merged. Example:
            // successes "Sent [A]" and "Sent [B]" both give the template "Sent [#]" and become
            // "Sent [A], [B]". A message without "[name]" keeps its text and is grouped only with
            // identical texts.
            var groupedMessages = productMessages
                .Where(x => !x.IsWrongProduct)
                .GroupBy(x => (
                    TextTemplate: x.Message.Replace($"[{x.ProductName}]", "[#]"),
                    x.IsSuccess))
                .Select(g =>
                {
                    var combinedProductNames = "[" + string.Join("], [", g.Select(x => x.ProductName)) + "]";
                    string finalText = g.Key.TextTemplate.Replace("[#]", combinedProductNames);
                    return (Text: finalText, g.Key.IsSuccess);
                })
                .ToList();

            var messageLines = new List<string>();

            // An empty input produces an empty message with no error.
            if (groupedMessages.Any())
            {
                messageLines.Add(string.Join(Environment.NewLine, groupedMessages.Select(x => x.Text)));
            }

            if (wrongProducts.Any())
            {
                var wrongProductsString = "[" + string.Join("], [", wrongProducts) + "]";
                var nonInventarisedProductMessage = string.Format(UIResources.NotAllProductsInventarised, wrongProductsString);
                messageLines.Add(nonInventarisedProductMessage);
            }

            // The result is an error if any product was wrong or any merged group failed, even
            // when other groups succeeded.
            var hasError = wrongProducts.Any() || groupedMessages.Any(x => !x.IsSuccess);
            return (string.Join(Environment.NewLine, messageLines), hasError);
        }

        // ReSharper disable MemberCanBeMadeStatic.Local

        private void InitializeInventarisationLock()
        {
            try
            {
                // The lock is requested for this host terminal and the current user; the returned
                // status decides the window's next step.
                var terminalId = deps.PluginOperations.Value.GetHostTerminalSettings().Id;
                var userName = GetCurrentUserName();
                var status = deps.InventarisationDraftDbOperations.Value.TryAcquireInventarisationDraftLock(terminalId, userName);

                deps.Log.Value.Info($"Initializing inventarisation draft lock for terminal '{terminalId}', user '{userName}'. Result: {status}.");

                switch (status)
                {
                    case InventarisationDraftLockAcquireStatus.Acquired:
                        OnInventarisationLockAcquired(terminalId);
                        break;

                    case InventarisationDraftLockAcquireStatus.AlreadyEditedOnOtherTerminal:
                        ShowInventarisationEditedOnOtherTerminal();
                        break;

                    case InventarisationDraftLockAcquireStatus.CanTakeOverIdleLock:
                        AskTakeOverIdleInventarisationLock(terminalId, userName);
                        break;

                    default:
                        // An unknown status falls into the general handler below, which shows an
                        // error and closes the window.
                        throw new InvalidOperationException($"Unknown inventarisation draft lock acquire status: {status}.");
                }
            }
            catch (Exception ex) when (MainTerminalConnectionHelper.IsMainTerminalUnavailable(ex))
            {
                deps.Log.Value.Warn(
                    "Failed to initialize inventarisation draft lock: the main terminal is unavailable. Closing the window. " + ex.Message);
                ShowMainTerminalUnavailableOnOpen();
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error("Failed to initialize inventarisation draft lock. Closing the window to protect the draft owner.", ex);
                // The window closes when this popup is dismissed, leaving the draft to whichever
                // terminal holds the lock.
                PopupContent = new OkMessageViewModel(
                    UIResources.Error,
                    UIResources.CouldNotInitializeInventarisationDraftLock,
                    DisposeAndClose);
            }
        }

        private void OnInventarisationLockAcquired(Guid terminalId)
        {
            // The owner id is stored before the write-off check and the draft restore, so the
            // lock-ownership check in ProceedInventarisation can compare against it.
            lockOwnerTerminalId = terminalId;
            ResolveUnconfirmedWriteOffs(false);
            deps.Log.Value.Info($"Inventarisation draft lock acquired by terminal '{terminalId}'. Restoring draft.");
            RestoreDraft();
            // Opening is refused only when there is no strong alcohol in the nomenclature and the
            // restored draft is empty. A draft with scanned bottles still opens.
            if (isStrongAlcoholNomenclatureEmpty && !InventariseProducts.Any())
            {
                // Если блюд не найдено и в черновике нет отсканированных бутылок не открываем пустую инвентаризацию.
                deps.Log.Value.Warn(
                    "Inventarisation is not opened: the draft is empty and no strong alcohol products are available " +
                    "in the plugin nomenclature. Showing the configuration error.");
                PopupContent = new OkMessageViewModel(
                    UIResources.Error,
                    UIResources.StrongAlcoholProductsNotConfiguredError,
                    DisposeAndClose);
                // On this path the lock owner is not watched, as the window closes when the popup
                // is dismissed.
                ShowUnconfirmedWriteOffResultIfAny();
                return;
            }
            // Watching the lock owner starts only once the draft is restored and the window stays
            // open.
            StartWatchingLockOwner(terminalId);
            ShowUnconfirmedWriteOffResultIfAny();
        }

        // ReSharper restore MemberCanBeMadeStatic.Local
    }
}
