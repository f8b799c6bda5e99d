/*
 * Records write-offs that the main terminal did not answer because of the connection, and later
 * settles them by checking the inventarisation draft. ReadDraftProductIdsBeforeSending takes a
 * snapshot of the draft's product ids before sending, and RememberUnconfirmedWriteOff stores each
 * unanswered write-off together with that snapshot and the lock owner. ResolveUnconfirmedWriteOffs
 * runs before every draft write, through ResolveUnconfirmedWriteOffsBeforeDraftWrite. It reads the
 * lock and the draft and sorts each entry into one of three groups: done and sent to EGAIS, not
 * done, or unknown. Losing the lock, or finding a foreign owner on open, marks entries as
 * interrupted, and these are reported as unknown. The results are merged into one stored message,
 * which ShowUnconfirmedWriteOffResultIfAny shows once; the rest of the file handles back
 * navigation and manual product choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Joins;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Windows;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Attributes.JetBrains;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.Exceptions;
using Exception = System.Exception;


namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation
{
    public sealed partial class InventarisationViewModel : WindowViewModelBase<IInventarisationViewModel>, IInventarisationViewModel
    {
        #region private members

        /// <summary>
        /// Holds the same value as ScanningIndicator.MinDuration, read once when the type is
        /// initialised.
        /// </summary>
        internal static readonly TimeSpan MinScanningIndicatorDuration = ScanningIndicator.MinDuration;

        #endregion

        #region unconfirmed write-offs

        /// <summary>
        /// Читает id товаров draft'а до отправки инвентаризации в ЕГАИС — сопоставление с draft'ом
        /// после отправки (неподтверждённые списания).
        /// </summary>
        private bool ReadDraftProductIdsBeforeSending()
        {
            // The snapshot replaces any earlier one, so a later RememberUnconfirmedWriteOff
            // compares against the draft as it was just before this send.
            try
            {
                // A HashSet keeps the later per-product Contains check constant-time.
                draftProductIdsBeforeSending = deps.InventarisationDraftDbOperations.Value.GetInventarisationDraftProducts()
                    .Select(x => x.ProductId).ToHashSet();
                return true;
            }
            catch (System.Exception e) when (MainTerminalConnectionHelper.IsMainTerminalUnavailable(e))
            {
                deps.Log.Value.Error(
                    "Failed to read the inventarisation draft before sending the inventarisation to EGAIS: "
                    + "no connection to the main terminal. The inventarisation is not sent.", e);
                // A null snapshot means later write-offs get WasInDraftBeforeSending false, so
                // they are reported as unknown instead of being checked against the draft.
                draftProductIdsBeforeSending = null;
                HandleMainTerminalConnectionLost(
                    "reading the draft before sending the inventarisation to EGAIS", false, false);
                // False tells the caller not to send the inventarisation.
                return false;
            }
            catch (System.Exception e)
            {
                // draft не прочитан — неподтверждённое списание проверить нечем, инвентаризация продолжается
                deps.Log.Value.Error(
                    "Failed to read the inventarisation draft before sending the inventarisation to EGAIS. "
                    + "The inventarisation continues; an unconfirmed write-off, if any, cannot be checked by the draft.", e);
                draftProductIdsBeforeSending = null;
                // Any error other than a lost connection still returns true: sending goes ahead
                // without a snapshot.
                return true;
            }
        }

        /// <summary>
        /// Запоминает неподтверждённое списание (товар, объёмы, дата, открытия) для проверки
        /// по draft при следующем успешном вызове главного терминала.
        /// </summary>
        private void RememberUnconfirmedWriteOff(Tuple<Guid, string> product,
            [InstantHandle] IReadOnlyList<(string Volume, decimal Value)> volumes,
            DateTime operationDate, [InstantHandle] IList<IOpenForBottlingEntityItem> openForBottlingsBeforeWriteOff)
        {
            // With no snapshot (null) this is false. For example, after a failed draft read, this
            // entry is later reported as unknown.
            var draftContainedProduct = draftProductIdsBeforeSending?.Contains(product.Item1) ?? false;
            // The open-for-bottling list is copied with ToList, so later changes to the caller's
            // list do not reach the stored entry. The current lockOwnerTerminalId is stored so the
            // ownership check can compare it with the lock later.
            unconfirmedWriteOffs.Add(new UnconfirmedWriteOff(product.Item1, product.Item2, volumes, operationDate,
                openForBottlingsBeforeWriteOff.ToList(), draftContainedProduct, lockOwnerTerminalId));
            deps.Log.Value.Warn(
                $"The write-off of product '{product.Item2}' ({product.Item1}) is not confirmed by the main terminal: "
                + $"no response because of the connection. "
                + $"Volumes: {string.Join(", ", volumes.Select(x => $"{x.Volume}: {x.Value}"))}. "
                + $"The product was {(draftContainedProduct ? "" : "NOT ")}in the draft before sending. "
                + $"The write-off is checked by the draft when the main terminal is available; until then the draft is not written by this terminal.");
        }

        /// <summary>
        /// Проверяет неподтверждённые списания по draft — вызывается при каждом
        /// успешном вызове главного терминала, до записи состояния экрана в draft.
        /// isOnlyInterrupted — обрабатываются только списания с прерванным владением draft,
        /// без чтения draft'а.
        /// </summary>
        private DraftWriteResult ResolveUnconfirmedWriteOffs(bool isOnlyInterrupted = false)
        {
            // With nothing pending this returns Written, so the caller's draft write proceeds at
            // once.
            if (!unconfirmedWriteOffs.HasAny)
            {
                return DraftWriteResult.Written;
            }

            var productMessages = new List<(string ProductName, string Message, bool IsError, bool CanHaveNotScanned)>();
            var notWrittenOff = new List<string>();
            var unknown = new List<string>();

            // владение draft прервано — неподтверждённые списания нельзя проверить по draft,
            // их результат неизвестен
            foreach (var writeOff in unconfirmedWriteOffs.TakeInterrupted())
            {
                deps.Log.Value.Warn($"Unconfirmed write-off of product '{writeOff.ProductName}': "
                    + $"the result is unknown, the inventarisation could be held by another terminal after the write-off. "
                    + $"Nothing is sent to EGAIS, the user is asked to check the balance.");
                unknown.Add(writeOff.ProductName);
            }

            // If only interrupted entries were asked for, or none remain after taking them, the
            // draft is not read. Otherwise the result is whatever the draft check returns:
            // Written, NoConnection or Failed.
            var result = isOnlyInterrupted || !unconfirmedWriteOffs.HasAny
                ? DraftWriteResult.Written
                : CheckUnconfirmedWriteOffsByDraft(productMessages, notWrittenOff, unknown);

            // The result is recorded even when the draft check failed, so unknown entries taken
            // from the interrupted set are still reported.
            AddUnconfirmedWriteOffResult(productMessages, notWrittenOff, unknown);
            return result;
        }

        /// <summary>
        /// Проверяет каждое оставшееся неподтверждённое списание по draft, заполняет
        /// productMessages, notWrittenOff, unknown. Сбой чтения draft'а — Failed/NoConnection,
        /// списания остаются в реестре. Если draft держит или менял другой терминал
        /// (lock и DraftLastChangedByTerminalId), результат списания неизвестен.
        /// </summary>
        private DraftWriteResult CheckUnconfirmedWriteOffsByDraft(
            List<(string ProductName, string Message, bool IsError, bool CanHaveNotScanned)> productMessages,
            List<string> notWrittenOff, List<string> unknown)
        {
            IInventarisationDraftLockEntityItem lockItem;
            HashSet<Guid> draftProductIdsNow;
            try
            {
                // The lock and the products are read in one try block before TakeAll. If either
                // read throws, the registry is untouched and the entries are retried at the next
                // draft write.
                var draftOperations = deps.InventarisationDraftDbOperations.Value;
                lockItem = draftOperations.GetInventarisationDraftLock();
                draftProductIdsNow = draftOperations.GetInventarisationDraftProducts()
                    .Select(x => x.ProductId).ToHashSet();
            }
            catch (System.Exception e) when (MainTerminalConnectionHelper.IsMainTerminalUnavailable(e))
            {
                // нет связи — draft не читаем, неподтверждённые списания остаются до появления связи
                deps.Log.Value.Warn($"Unconfirmed write-offs ({string.Join(", ", unconfirmedWriteOffs.GetProductNames())}) "
                    + $"are not checked: no connection to the main terminal. {e.Message}");
                // NoConnection is returned apart from Failed, so a caller can handle a lost
                // connection separately from other read errors.
                return DraftWriteResult.NoConnection;
            }
            catch (System.Exception e)
            {
                // draft не прочитан — неподтверждённые списания остаются до следующей записи
                deps.Log.Value.Error($"Unconfirmed write-offs ({string.Join(", ", unconfirmedWriteOffs.GetProductNames())}) "
                    + $"are not checked: failed to read the draft lock or the draft. They are checked before the next draft write.", e);
                return DraftWriteResult.Failed;
            }

            // Entries are taken only after both reads succeed. The checks run in order: was the
            // product in the snapshot, then does the same terminal still own the draft, then is
            // the product still in the draft.
            foreach (var writeOff in unconfirmedWriteOffs.TakeAll())
            {
                // draft не содержал товара до отправки — по draft неизвестно, отработал ли
                // запрос, считать списание не сделанным нельзя
                if (!writeOff.WasInDraftBeforeSending)
                {
                    deps.Log.Value.Warn($"Unconfirmed write-off of product '{writeOff.ProductName}': "
                        + $"the result is unknown, the product was not in the draft before sending. "
                        + $"The user is asked to check the balance.");
                    unknown.Add(writeOff.ProductName);
                    continue;
                }
                // draft сменил владельца или записал другой терминал — собственного списания чужое
                // редактирование не подтверждает
                if (!IsDraftChangedOnlyBy(lockItem, writeOff.TerminalId))
                {
                    deps.Log.Value.Warn($"Unconfirmed write-off of product '{writeOff.ProductName}': " +
                        $"the result is unknown, the inventarisation was held by another terminal after the write-off " +
                        $"(lock owner: '{lockItem?.TerminalId?.ToString() ?? "none"}', " +
                        $"draft last changed by: '{lockItem?.DraftLastChangedByTerminalId?.ToString() ?? "unknown"}', " +
                        $"write-off terminal: '{writeOff.TerminalId}'). Nothing is sent to EGAIS, " +
                        $"the user is asked to check the balance.");
                    unknown.Add(writeOff.ProductName);
                    continue;
                }

                // товар есть в draft — главный терминал списание не сделал
                if (draftProductIdsNow.Contains(writeOff.ProductId))
                {
                    deps.Log.Value.Info($"Unconfirmed write-off of product '{writeOff.ProductName}' was NOT done by the main terminal: "
                        + $"the product is still in the draft. The product is not inventarised.");
                    notWrittenOff.Add(writeOff.ProductName);
                }
                else
                {
                    deps.Log.Value.Warn($"Unconfirmed write-off of product '{writeOff.ProductName}' WAS done by the main terminal: "
                        + $"the product is no longer in the draft. Sending the written-off volumes to EGAIS.");
                    productMessages.Add(CompleteConfirmedWriteOff(writeOff));
                }
            }

            return DraftWriteResult.Written;
        }

        /// <summary>
        /// Владение draft принадлежит терминалу: этот же терминал записал последние изменения
        /// и связка lock + draft консистентна — без смены владения.
        /// </summary>
        private static bool IsDraftChangedOnlyBy(IInventarisationDraftLockEntityItem lockItem, Guid terminalId)
        {
            // Both ids must match the write-off's terminal. A null lock gives false, because the
            // lifted null == Guid comparison is false. For example, if this terminal owns the lock
            // but another terminal last changed the draft, the result is false.
            return lockItem?.TerminalId == terminalId && lockItem.DraftLastChangedByTerminalId == terminalId;
        }

        /// <summary>
        /// При открытии: если draft уже принадлежит другому терминалу,
        /// неподтверждённые списания этого терминала проверить по draft нельзя — их результат неизвестен.
        /// Сбой чтения draft'а — тоже неизвестен.
        /// </summary>
        private void MarkUnconfirmedWriteOffsNotOwnedOnOpen()
        {
            if (!unconfirmedWriteOffs.HasAny)
            {
                return;
            }

            IInventarisationDraftLockEntityItem lockItem;
            try
            {
                // Every exception is caught here, not only connection loss: any failed lock read
                // makes all pending entries unknown.
                lockItem = deps.InventarisationDraftDbOperations.Value.GetInventarisationDraftLock();
            }
            catch (System.Exception e)
            {
                deps.Log.Value.Error($"Failed to read the inventarisation draft lock before opening: "
                    + $"unconfirmed write-offs ({string.Join(", ", unconfirmedWriteOffs.GetProductNames())}) "
                    + "cannot be checked by the draft, their result is unknown.", e);
                // This is called with null instead of a filter, the same call used when the lock
                // is lost.
                unconfirmedWriteOffs.MarkOwnershipInterrupted(null);
                return;
            }

            deps.Log.Value.Info($"Opening with unconfirmed write-offs ({string.Join(", ", unconfirmedWriteOffs.GetProductNames())}): "
                + $"lock owner '{lockItem?.TerminalId?.ToString() ?? "none"}', "
                + $"draft last changed by '{lockItem?.DraftLastChangedByTerminalId?.ToString() ?? "unknown"}'.");
            // Each entry is tested on its own. Entries whose terminal still owns the lock and made
            // the last draft change stay checkable; the others become interrupted.
            unconfirmedWriteOffs.MarkOwnershipInterrupted(
                writeOff => !IsDraftChangedOnlyBy(lockItem, writeOff.TerminalId));
        }

        /// <summary>
        /// Владение draft прервано (лок потерян) — неподтверждённые списания
        /// по draft больше не проверить, их результат неизвестен.
        /// </summary>
        private void MarkUnconfirmedWriteOffsOwnershipInterrupted()
        {
            if (!unconfirmedWriteOffs.HasAny)
            {
                return;
            }
            deps.Log.Value.Warn($"The inventarisation draft lock is lost: unconfirmed write-offs "
                + $"({string.Join(", ", unconfirmedWriteOffs.GetProductNames())}) cannot be checked by the draft any more, "
                + $"their result is unknown.");
            // Called with a null filter, the same call used when the lock read fails on open.
            unconfirmedWriteOffs.MarkOwnershipInterrupted(null);
        }

        /// <summary>
        /// Завершает списание, подтверждённое по draft: отправляет списанные объёмы в ЕГАИС.
        /// При признаке isPartialSuccess товар убирается из списка инвентаризации.
        /// </summary>
        private (string ProductName, string Message, bool IsError, bool CanHaveNotScanned)
            CompleteConfirmedWriteOff(UnconfirmedWriteOff writeOff)
        {
            var product = new Tuple<Guid, string>(writeOff.ProductId, writeOff.ProductName);
            try
            {
                // The stored volumes are passed as two separate fresh lists, together with the
                // open-for-bottling state saved before the write-off and the original operation
                // date.
                SendWrittenOffVolumesToEgais(product,
                    writeOff.Volumes.ToList(),
                    writeOff.Volumes.ToList(),
                    writeOff.OpenForBottlingsBeforeWriteOff.ToList(), writeOff.OperationDate,
                    out var message, out var isPartialSuccess, out var canOwnWriteOff);
                if (isPartialSuccess)
                {
                    // ToList copies the matches first, so removing items does not change the
                    // collection while it is being enumerated.
                    foreach (var inventariseProduct in InventariseProducts.Where(x => x.Id == writeOff.ProductId).ToList())
                    {
                        InventariseProducts.Remove(inventariseProduct);
                    }
                    // The product list is hidden once the last product is removed.
                    IsShowInventariseProducts = InventariseProducts.Any();
                }

                // The tuple's third element gets isPartialSuccess and the fourth gets
                // canOwnWriteOff.
                return (writeOff.ProductName, message, isPartialSuccess, canOwnWriteOff);
            }
            catch (System.Exception e)
            {
                // A failure while sending is turned into a fatal-error message for this product,
                // so the other entries in the loop are still processed.
                deps.Log.Value.Error($"Failed to complete the confirmed write-off of product '{writeOff.ProductName}': "
                    + $"{e.ExceptionMessages()}", e);
                return (writeOff.ProductName, string.Join(Environment.NewLine,
                    BuildExciseStampsErrorMessages(new[] { (UIResources.CouldNotInventariseDueToFatalError, writeOff.ProductName) })),
                    false, true);
            }
        }

        /// <summary>
        /// Составляет и запоминает общий результат проверки неподтверждённых списаний из трёх групп.
        /// Повторная проверка дописывает результат к прежнему с прежним
        /// уровнем важности — не понижает.
        /// </summary>
        private void AddUnconfirmedWriteOffResult(
            List<(string ProductName, string Message, bool IsError, bool CanHaveNotScanned)> productMessages,
            List<string> notWrittenOff, List<string> unknown)
        {
            var resultMessages = new List<string>();
            var isError = false;
            // BuildInventarisationResultMessage decides whether the EGAIS results count as an
            // error.
            if (productMessages.Any())
            {
                var (resultMessage, hasError) = BuildInventarisationResultMessage(productMessages);
                resultMessages.Add(resultMessage);
                isError |= hasError;
            }
            if (notWrittenOff.Any())
            {
                resultMessages.Add(string.Format(UIResources.InventarisationUnconfirmedWriteOffNotDone,
                    FormatProductNames(notWrittenOff)));
                // Not-done and unknown groups always raise the level to Error.
                isError = true;
            }
            if (unknown.Any())
            {
                resultMessages.Add(string.Format(UIResources.InventarisationUnconfirmedWriteOffUnknown,
                    FormatProductNames(unknown)));
                isError = true;
            }
            // If nothing new came out of this check, any earlier stored result stays as it is.
            if (!resultMessages.Any())
            {
                return;
            }

            // The previous text goes first and an earlier Error level is kept. For example, a
            // stored Error "[X] unknown" followed by one successful send gives level Error and
            // text "[X] unknown", a newline, then the new send message.
            if (unconfirmedWriteOffResult.HasValue)
            {
                var value = unconfirmedWriteOffResult.Value;
                resultMessages.Insert(0, value.Message);
                isError |= value.Level == UIResources.Error;
            }
            // The level is either the Error resource or the Inventarisation resource, and the
            // messages are joined by newlines.
            unconfirmedWriteOffResult = (isError ? UIResources.Error : UIResources.Inventarisation,
                string.Join(Environment.NewLine, resultMessages));
        }

        /// <summary>
        /// Показывает результат проверки неподтверждённых списаний один раз.
        /// По кнопке сообщения возвращается попап, открытый до него, иначе сбрасывается сканирование.
        /// Если блокировка потеряна без перезагрузки окна — результат только пишется в лог.
        /// </summary>
        private void ShowUnconfirmedWriteOffResultIfAny()
        {
            // While the window is disposed or the main terminal is unavailable, the result is kept
            // and shown on a later call.
            if (!unconfirmedWriteOffResult.HasValue || isDisposed || isMainTerminalUnavailable)
            {
                return;
            }
            var (level, message) = unconfirmedWriteOffResult.Value;
            // Stops the same result popup from being opened twice.
            if (unconfirmedWriteOffResultPopup != null && PopupContent == unconfirmedWriteOffResultPopup)
            {
                return; // попап результата уже открыт
            }
            // lock потерян без перезагрузки — показывается сообщение о потере блокировки,
            // окно закроется; результат только пишется в лог
            if (isLockLost && !isReloadConfirmationPending)
            {
                unconfirmedWriteOffResult = null;
                unconfirmedWriteOffResultPopup = null;
                deps.Log.Value.Warn($"The unconfirmed write-off check result is not shown: "
                    + $"the lock lost message is shown, the window will be closed. Result: {message}");
                return;
            }

            // The popup that is currently open is captured here so it can be restored after the
            // result popup is closed.
            var nextPopupContent = PopupContent;
            deps.Log.Value.Info($"Showing the unconfirmed write-off check result: {message}");
            // The variable is declared before construction so the callback can compare the stored
            // popup with this exact instance.
            OkMessageViewModel popup = null;
            popup = new OkMessageViewModel(level, message, () =>
            {
                // The stored result is cleared only if this is still the current result popup; a
                // callback from a replaced popup cannot erase a newer result.
                if (unconfirmedWriteOffResultPopup == popup)
                {
                    unconfirmedWriteOffResult = null;
                    unconfirmedWriteOffResultPopup = null;
                }
                // после закрытия результата возвращается попап, открытый до него,
                // иначе сбрасывается сканирование
                PopupContent = null;
                if (nextPopupContent != null)
                {
                    PopupContent = nextPopupContent;
                }
                else
                {
                    ResetScanned();
                }
            }, isError: false);
            unconfirmedWriteOffResultPopup = popup;
            PopupContent = null; // конкурирующий попап заменяется без вызова action
            PopupContent = popup;
        }

        /// <summary>
        /// Проверяет неподтверждённые списания по draft перед записью состояния экрана в draft —
        /// иначе запись вернула бы списанные товары в draft и проверка по draft стала бы бесполезной.
        /// null — проверка пройдена; иначе результат и описание сбоя.
        /// </summary>
        private DraftWriteOutcome? ResolveUnconfirmedWriteOffsBeforeDraftWrite(string operation)
        {
            // Calls ResolveUnconfirmedWriteOffs with its default of false, so the draft is read
            // when entries remain.
            var resolveResult = ResolveUnconfirmedWriteOffs();
            if (resolveResult == DraftWriteResult.Written)
            {
                return null;
            }

            // A non-null outcome tells the caller to skip the write. This keeps the screen state
            // from putting written-off products back into the draft before they are checked.
            deps.Log.Value.Warn($"{operation} is skipped: unconfirmed write-offs are not checked yet, "
                + $"writing the screen state could return the products into the draft.");
            return new DraftWriteOutcome(resolveResult, $"checking unconfirmed write-offs before {operation}");
        }

        private static string FormatProductNames(IEnumerable<string> names)
        {
            // For example, ["A", "B"] becomes "[A], [B]", and an empty sequence becomes "[]".
            return "[" + string.Join("], [", names) + "]";
        }

        #endregion

        #region private command methods


        private void OnGoBack()
        {
            GoToPreviousContent();
        }

        private void OnChooseProductManuallyAnswer(bool yes)
        {
            if (!yes)
            {
                // Cancelling clears both the scanned stamp and the EAN, closes the popup and
                // resets scanning, so the next scan starts from a clean state.
                deps.Log.Value.Info($"Selected '{UIResources.Cancel}'!");
                scannedExciseStamp = null;
                scannedEan = null;
                PopupContent = null;
                ResetScanned();
                return;
            }

            deps.Log.Value.Info($"Selected to choose product manually!");

            ChooseProduct();
        }

        private bool IsScannedExciseStamp(IOpenForBottlingEntityItem x)
        {
            // Plain string equality: a null scannedExciseStamp matches only items whose stamp is
            // also null.
            return x.ExciseStamp == scannedExciseStamp;
        }

        // ReSharper disable once UnusedMember.Local
        private void OnStrongAlcoholProductChosen(StrongAlcoholProductForBottling chosenStrongAlcoholProduct)
        {
            // A null choice is treated as cancel and clears the same state as declining manual
            // choice, plus SelectedProduct.
            if (chosenStrongAlcoholProduct == null)
            {
                scannedEan = null;
                scannedExciseStamp = null;
                SelectedProduct = null;
                PopupContent = null;
                ResetScanned();
                return;
            }

            // Only Id and Name are filled in from the chosen product.
            SelectedProduct = new InventariseProduct
            {
                Id = chosenStrongAlcoholProduct.ProductId, 
                Name = chosenStrongAlcoholProduct.Name
            };
            
            deps.Log.Value.Info($"Selected package product: '{chosenStrongAlcoholProduct.Name}'");

            // The flow continues with the product id of the chosen product.
            IsShownEnterBottlesOrSelectProduct(chosenStrongAlcoholProduct.ProductId);
        
        }

        #endregion

    }
}
