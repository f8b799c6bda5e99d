/*
 * Keeps this terminal's hold on the shared inventarisation draft lock and reacts when the hold
 * ends. Lock loss can come from the watcher thread (OnInventarisationLockLost) or from a rejected
 * write (OnDraftChangeRejected). Both go to HandleInventarisationLockLost, which sets isLockLost,
 * stops the watcher and then does one of two things. It may take a released lock back and reload
 * the draft through TryReloadDraftAfterLockReleased, waiting for the user in
 * OnReloadedDraftConfirmed. Otherwise it shows a closing message. The flags isLockLost,
 * isReloadConfirmationPending and lockLostWhileReloadConfirmation together decide whether a new
 * loss signal is handled, deferred or ignored. Other members ask before taking over an idle lock,
 * check ownership before sending to EGAIS, and release the lock when the window closes.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation
{
    public sealed partial class InventarisationViewModel : WindowViewModelBase<IInventarisationViewModel>, IInventarisationViewModel
    {
        /// <summary>
        /// The main terminal rejected a draft-changing write: this terminal does not own the inventarisation draft lock anymore.
        /// Handled like a lock loss.
        /// </summary>
        private void OnDraftChangeRejected(string rejectedOperation)
        {
            // Reads the lock record again to find who holds it now. This is null when the read
            // failed, because TryGetInventarisationDraftLock logs the error and returns null.
            Guid? ownerTerminalIdOpt = TryGetInventarisationDraftLock()?.TerminalId;
            // Only a non-empty id that differs from this terminal counts as a new owner. If the
            // record still names this terminal, or holds Guid.Empty, null is passed on, and
            // HandleInventarisationLockLost treats null as a released lock that it may take back.
            Guid? currentOwnerTerminalId =
                ownerTerminalIdOpt is Guid ownerTerminalId && ownerTerminalId != Guid.Empty && ownerTerminalId != lockOwnerTerminalId
                    ? (Guid?)ownerTerminalId
                    : null;
            deps.Log.Value.Warn($"The main terminal rejected {rejectedOperation}: terminal '{lockOwnerTerminalId}' "
                + $"no longer owns the inventarisation draft lock. Current lock owner: '"
                + $"{(currentOwnerTerminalId?.ToString() ?? "none (the lock is released)")}'. Nothing was written to the draft.");
            // A rejected write follows the same path as a loss reported by the watcher, so both
            // show the same message and end the same way.
            HandleInventarisationLockLost(currentOwnerTerminalId);
        }

        #region Events

        /// <summary>
        /// Подписывается на ввод пользователя в окне инвентаризации.
        /// </summary>
        private void SubscribeToUserInput() => userActivity.Subscribe();

        /// <summary>
        /// Признак действия пользователя в окне.
        /// </summary>
        internal static bool IsUserInput(InputEventArgs input) => UserInputActivityTracker.IsUserInput(input);

        /// <summary>
        /// Фиксирует действие пользователя в окне инвентаризации.
        /// </summary>
        internal void RegisterUserActivity() => userActivity.Register();

        /// <summary>
        /// Забирает зафиксированное действие пользователя (для наблюдателя блокировки).
        /// </summary>
        internal bool TakeUserActivity() => userActivity.Take();

        #endregion

        #region Inventarisation draft lock

        /// <summary>
        /// Инвентаризация редактируется на другом терминале: показывает сообщение и закрывает окно.
        /// </summary>
        private void ShowInventarisationEditedOnOtherTerminal()
        {
            // If the lock could not be read, lockItem is null. GetTerminalName(null) then gives an
            // empty string and the user name is null, so the message uses its variant without a
            // user.
            var lockItem = TryGetInventarisationDraftLock();
            string terminalName = GetTerminalName(lockItem?.TerminalId);
            string userName = lockItem?.UserName;
            deps.Log.Value.Warn($"Inventarisation is being edited on terminal '{terminalName}' by user '{userName}' (last user action {lockItem?.LastActivityTime:O}). "
                + "Simultaneous editing is forbidden, takeover is not allowed while the user is working. Closing the window.");
            // The only action on this popup is OK, which calls DisposeAndClose, so the window
            // always closes here.
            PopupContent = new OkMessageViewModel(UIResources.Inventarisation, GetInventarisationEditedMessage(terminalName, userName), DisposeAndClose, false);
        }

        /// <summary>
        /// Сообщение о блокировке инвентаризации другим терминалом.
        /// </summary>
        private static string GetInventarisationEditedMessage(string terminalName, string userName)
        {
            // Chooses the format without a user when the name is null, empty or whitespace. That
            // is the case when the owner terminal stored no user name, for example because
            // GetCurrentUserName returned null there.
            return string.IsNullOrWhiteSpace(userName)
                ? string.Format(UIResources.InventarisationEditedOnOtherTerminalWithoutUser, terminalName)
                : string.Format(UIResources.InventarisationEditedOnOtherTerminal, terminalName, userName);
        }

        /// <summary>
        /// Блокировка принадлежит другому терминалу, действия пользователя от него есть, но их давно не было:
        /// спрашивает подтверждение и при согласии перехватывает блокировку за этим терминалом.
        /// </summary>
        private void AskTakeOverIdleInventarisationLock(Guid terminalId, string userName)
        {
            // Reads the lock again instead of trusting the caller, so the question names the
            // terminal that holds the lock right now. If the read fails, ownerTerminalId is
            // Guid.Empty and that value goes on to the forced takeover.
            var lockItem = TryGetInventarisationDraftLock();
            Guid ownerTerminalId = lockItem?.TerminalId ?? Guid.Empty;
            string ownerTerminalName = GetTerminalName(lockItem?.TerminalId);
            string ownerUserName = lockItem?.UserName;
            deps.Log.Value.Warn($"Inventarisation is held by terminal '{ownerTerminalName}' ({ownerTerminalId}), user '{ownerUserName}', "
                + $"but there were no user actions there since {lockItem?.LastActivityTime:O}. "
                + $"Asking the user on terminal '{terminalId}' whether to take the inventarisation over.");
            string editedMessage = GetInventarisationEditedMessage(ownerTerminalName, ownerUserName);
            PopupContent = new YesNoMessageViewModel(
                UIResources.Inventarisation,
                string.Format(UIResources.InventarisationForceTakeOverQuestion, editedMessage, ownerTerminalName),
                confirmed =>
                {
                    // Runs when the user answers Yes or No. terminalId and userName belong to this
                    // terminal; ownerTerminalId and ownerTerminalName were captured when the
                    // question was built.
                    deps.Log.Value.Info($"User '{userName}' {(confirmed ? "confirmed" : "declined")} takeover of the inventarisation on terminal "
                        + $"'{terminalId}' from idle terminal '{ownerTerminalName}' ({ownerTerminalId}).");
                    if (!confirmed)
                    {
                        // Declining closes the window without touching the lock.
                        DisposeAndClose();
                        return;
                    }
                    ResetScanned();
                    InventarisationDraftLockAcquireStatus? status = null;
                    try
                    {
                        // Passes the owner seen when the question was asked together with this
                        // terminal's id and user. The returned status picks the branch below.
                        status = deps.InventarisationDraftDbOperations.Value.ForceTakeOverInventarisationDraftLock(terminalId, userName, ownerTerminalId);
                        deps.Log.Value.Info($"Takeover of the inventarisation draft lock by terminal '{terminalId}' from terminal '{ownerTerminalId}'. Result: {status}.");
                        if (status == InventarisationDraftLockAcquireStatus.Acquired)
                        {
                            // On success, work continues through OnInventarisationLockAcquired,
                            // the same path used when the lock is acquired normally.
                            OnInventarisationLockAcquired(terminalId);
                            return;
                        }
                    }
                    catch (Exception exTakeover) when (MainTerminalConnectionHelper.IsMainTerminalUnavailable(exTakeover))
                    {
                        // When the main terminal is unreachable, the dedicated unavailable message
                        // replaces the generic error popup at the end.
                        deps.Log.Value.Warn($"Takeover of the inventarisation draft lock by terminal '{terminalId}' from terminal '{ownerTerminalId}' failed: the main terminal is unavailable. Closing the window. " + exTakeover.Message);
                        ShowMainTerminalUnavailableOnOpen();
                        return;
                    }
                    catch (Exception exTakeover)
                    {
                        // Any other failure leaves status null, so control falls through to the
                        // generic error popup below.
                        deps.Log.Value.Error($"Failed to take over the inventarisation draft lock by terminal '{terminalId}' from terminal '{ownerTerminalId}'.", exTakeover);
                    }

                    // The owner terminal is active again, so the user gets the same closing
                    // message as when the lock is not idle.
                    if (status == InventarisationDraftLockAcquireStatus.HeldByEditingTerminal)
                    {
                        deps.Log.Value.Warn($"Takeover by terminal '{terminalId}' is refused: a user is working on the lock owner terminal again. "
                            + "Showing the 'edited on other terminal' message.");
                        ShowInventarisationEditedOnOtherTerminal();
                        return;
                    }
                    if (status == InventarisationDraftLockAcquireStatus.HeldByOtherTerminal)
                    {
                        deps.Log.Value.Warn($"Takeover by terminal '{terminalId}' is refused: the lock was taken by another (idle) terminal while the user was confirming. "
                            + "Asking again.");
                        // Another idle terminal got the lock while the question was open. Asking
                        // again re-reads the lock, so the new question names the new owner. This
                        // repeats only while the user keeps confirming and the lock keeps moving
                        // between idle terminals.
                        AskTakeOverIdleInventarisationLock(terminalId, userName);
                        return;
                    }
                    // Any other status, or null after an exception, ends in an error popup whose
                    // OK closes the window.
                    deps.Log.Value.Warn($"Takeover of the inventarisation draft lock by terminal '{terminalId}' failed (result: {(status?.ToString() ?? "error")}). Closing the window.");
                    PopupContent = new OkMessageViewModel(UIResources.Error, UIResources.CouldNotInitializeInventarisationDraftLock, DisposeAndClose, false);
                },
                UIResources.Yes,
                UIResources.No,
                false,
                false,
                false);
        }

        /// <summary>
        /// Returns null instead of throwing. Callers that only build messages can then go on with
        /// an unknown owner, and their null checks pick the variants without a terminal or user.
        /// </summary>
        private IInventarisationDraftLockEntityItem TryGetInventarisationDraftLock()
        {
            try
            {
                return deps.InventarisationDraftDbOperations.Value.GetInventarisationDraftLock();
            }
            catch (Exception e)
            {
                deps.Log.Value.Error("Failed to read the inventarisation draft lock (owner terminal and user for the message are unknown).", e);
                return null;
            }
        }

        /// <summary>
        /// Имя текущего пользователя braratroFront, иначе — пользователя плагина.
        /// </summary>
        private string GetCurrentUserName()
        {
            // Prefers the user logged in on the host and falls back to the plugin's own user. Any
            // exception gives null.
            try
            {
                var pluginOperations = deps.PluginOperations.Value;
                string currentUserName = pluginOperations.GetCurrentUser()?.Name;
                // A whitespace-only name counts as missing, so such a name is never written to the
                // lock.
                if (!string.IsNullOrWhiteSpace(currentUserName))
                {
                    return currentUserName;
                }
                // Used when no braratroFront user is logged in. It may also be null.
                string pluginUserName = pluginOperations.GetUser(pluginOperations.GetCredentials())?.Name;
                deps.Log.Value.Warn($"The current braratroFront user is not defined, the plugin user '{pluginUserName}' is written to the inventarisation draft lock.");
                return pluginUserName;
            }
            catch (Exception e)
            {
                // Null here makes other terminals show the message without a user name, as
                // GetInventarisationEditedMessage shows.
                deps.Log.Value.Error("Failed to resolve the current user name for the inventarisation draft lock. Other terminals will see the lock message without the user name.", e);
                return null;
            }
        }

        private void ReleaseInventarisationDraftLock()
        {
            // Any call to the main terminal would fail while it is unreachable, so the release is
            // not attempted at all.
            if (isMainTerminalUnavailable)
            {
                deps.Log.Value.Warn("Inventarisation window closed without connection to the main terminal: the inventarisation draft lock is not released. It is released when this terminal opens the inventarisation again or restarts the plugin; other terminals may take it over (with confirmation) after the idle timeout without user actions.");
                return;
            }
            try
            {
                // Uses the host terminal's own id. The release is conditional on ownership, so a
                // lock already held by another terminal is left in place.
                Guid terminalId = deps.PluginOperations.Value.GetHostTerminalSettings().Id;
                deps.InventarisationDraftDbOperations.Value.ReleaseInventarisationDraftLockIfOwnedBy(terminalId);
                deps.Log.Value.Info($"Inventarisation window closed: the inventarisation draft lock is released if it was owned by terminal '{terminalId}'.");
            }
            catch (Exception e)
            {
                deps.Log.Value.Error("Failed to release inventarisation draft lock. Other terminals will be able to take it over (with confirmation) after the idle timeout without user actions.", e);
            }
        }

        /// <summary>
        /// Наименование терминала по TerminalId: из конфигурации плагина, затем из braratroFront.
        /// Если терминал не найден, то возвращается его идентификатор.
        /// </summary>
        private string GetTerminalName(Guid? terminalId)
        {
            // A null id gives an empty string without any lookup. This happens when the lock
            // record could not be read.
            if (terminalId == null)
            {
                return string.Empty;
            }
            try
            {
                // The plugin configuration is checked first. Its Terminals list may be null, and
                // then the lookup falls through to the host.
                var terminal = deps.ConfigService.Value.GetConfig().Terminals?.FirstOrDefault(x => x.Id == terminalId.Value);
                if (!string.IsNullOrEmpty(terminal?.Name))
                {
                    return terminal.Name;
                }

                // The host's terminal list is the second source, used only when the configuration
                // has no non-empty name.
                var braratroTerminal = deps.PluginOperations.Value.TryGetTerminalById(terminalId.Value);
                if (!string.IsNullOrEmpty(braratroTerminal?.Name))
                {
                    return braratroTerminal.Name;
                }
                deps.Log.Value.Info($"Terminal name was not found in config or in braratroFront for terminal '{terminalId.Value}'. Falling back to the terminal id.");
                // When neither source knows the terminal, its id string is shown, so the message
                // still identifies it. An exception during lookup falls back to the id as well.
                return terminalId.Value.ToString();
            }
            catch (Exception e)
            {
                deps.Log.Value.Error("Failed to resolve terminal name.", e);
                return terminalId.Value.ToString();
            }
        }

        /// <summary>
        /// Проверяет перед отправкой в ЕГАИС, что блокировка черновика всё ещё принадлежит этому терминалу.
        /// </summary>
        /// <returns>false – блокировка потеряна или проверить её не удалось</returns>
        private bool EnsureInventarisationLockOwned()
        {
            // Once the lock is lost, no call to the main terminal is made. Returning false stops
            // the send.
            if (isLockLost)
            {
                deps.Log.Value.Warn($"The inventarisation draft lock check is skipped: the lock was already lost by terminal '{lockOwnerTerminalId}'.");
                return false;
            }
            try
            {
                // The renewal doubles as the ownership check. False means the main terminal
                // refused, and that is handled as a lock loss through OnDraftChangeRejected.
                if (!deps.InventarisationDraftDbOperations.Value.RenewInventarisationDraftLock(lockOwnerTerminalId, true))
                {
                    OnDraftChangeRejected("checking the lock before sending the inventarisation to EGAIS");
                    return false;
                }
                return true;
            }
            catch (Exception e) when (MainTerminalConnectionHelper.IsMainTerminalUnavailable(e))
            {
                deps.Log.Value.Error($"Failed to check the inventarisation draft lock of terminal '{lockOwnerTerminalId}' before sending the inventarisation to EGAIS: no connection to the main terminal. The inventarisation is not sent.", e);
                // A lost connection goes to the shared connection-lost handling instead of being
                // treated as a lock loss.
                HandleMainTerminalConnectionLost("checking the lock before sending the inventarisation to EGAIS", false, false);
                return false;
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Failed to check the inventarisation draft lock of terminal '{lockOwnerTerminalId}' before sending the inventarisation to EGAIS (no connection to the main terminal?). The inventarisation is not sent, the user is asked to retry.", e);
                // Other failures do not mark the lock as lost. The window stays open, OK calls
                // ResetScanned, and the user may try the send again.
                PopupContent = new OkMessageViewModel(UIResources.Error, UIResources.InventarisationLockCheckFailed, ResetScanned, false);
                return false;
            }
        }

        /// <summary>
        /// Запускает наблюдение за владельцем блокировки черновика инвентаризации.
        /// </summary>
        private void StartWatchingLockOwner(Guid terminalId)
        {
            try
            {
                // The watcher gets four inputs: the terminal id, a callback for a lost lock,
                // TakeUserActivity so it can consume the activity flag, and a callback for
                // connection changes.
                deps.InventarisationDraftLockWatcher.Value.Start(terminalId, OnInventarisationLockLost, TakeUserActivity, OnMainTerminalConnectionChanged);
                // If the connection was already lost before the watcher started, it is told at
                // once so its state matches the window's state.
                if (isMainTerminalUnavailable)
                {
                    deps.InventarisationDraftLockWatcher.Value.ReportMainTerminalUnavailable();
                }
            }
            catch (Exception e)
            {
                // A failed start is only logged and the window keeps working. The log text states
                // what happens without renewal.
                deps.Log.Value.Error($"Failed to start renewing the inventarisation draft lock of terminal '{terminalId}'. Without renewal user actions are not delivered, "
                    + "so after the idle timeout other terminals may take the inventarisation over (with confirmation); draft writes are still checked by owner.", e);
            }
        }

        private void StopWatchingLockOwner()
        {
            try
            {
                // Exceptions are swallowed so that lock-loss handling and closing can go on after
                // a failed stop.
                deps.InventarisationDraftLockWatcher.Value.Stop();
            }
            catch (Exception e)
            {
                deps.Log.Value.Error("Failed to stop watching the owner of the inventarisation draft lock.", e);
            }
        }

        /// <summary>
        /// Сигнал наблюдателя о потере блокировки: обрабатывается в потоке окна.
        /// </summary>
        private void OnInventarisationLockLost(Guid? newOwnerTerminalId)
        {
            deps.Log.Value.Warn($"Lock watcher reported that terminal '{lockOwnerTerminalId}' lost the inventarisation draft lock. "
                + $"New owner: '{(newOwnerTerminalId?.ToString() ?? "none")}'.");
            // uiDispatcher is copied to a local once, so the null check and the call below both
            // use the same instance.
            Dispatcher dispatcher = uiDispatcher;
            // Without a dispatcher, or when already on the window's thread, the loss is handled
            // directly on the calling thread.
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                HandleInventarisationLockLost(newOwnerTerminalId);
                return;
            }
            // Invoke blocks the watcher's thread until the window has handled the loss, so the
            // watcher does not go on before isLockLost is set.
            dispatcher.Invoke(() => HandleInventarisationLockLost(newOwnerTerminalId));
        }

        internal void HandleInventarisationLockLost(Guid? newOwnerTerminalId)
        {
            // After the window is disposed, late signals from the watcher or from writes are
            // dropped.
            if (isDisposed)
            {
                deps.Log.Value.Info($"The inventarisation draft lock lost signal is ignored: the window of terminal '{lockOwnerTerminalId}' is already closed.");
                return;
            }
            // While the reloaded-draft message is open, a new loss must not replace that popup. It
            // is stored and handled in OnReloadedDraftConfirmed. Only the latest owner is kept.
            if (isLockLost && isReloadConfirmationPending)
            {
                deps.Log.Value.Warn($"The inventarisation draft lock is lost again by terminal '{lockOwnerTerminalId}' while the reloaded draft message is shown. "
                    + $"New owner: '{(newOwnerTerminalId?.ToString() ?? "none")}'. The loss is handled after the user confirms the message.");
                lockLostWhileReloadConfirmation = (true, newOwnerTerminalId);
                return;
            }
            // Every other repeat signal is dropped, because the first one already shows the
            // closing message.
            if (isLockLost)
            {
                deps.Log.Value.Info("The inventarisation draft lock lost signal is ignored: the lock loss is already being handled, the message is already shown.");
                return;
            }
            // The lock is gone, so the connection-lost state no longer applies. Its saved popup
            // and unsaved-changes flag are discarded, and the lock popup takes the place of the
            // waiting popup.
            if (isMainTerminalUnavailable)
            {
                deps.Log.Value.Info("The connection to the main terminal is restored, but the inventarisation draft lock is lost: the waiting popup is replaced with the lock message.");
                isMainTerminalUnavailable = false;
                popupBeforeMainTerminalConnectionLost = null;
                hasDraftChangesNotSavedWithoutMainTerminal = false;
            }
            // Set before the watcher is stopped, so signals that arrive during the rest of this
            // method hit the checks above and are ignored.
            isLockLost = true;
            StopWatchingLockOwner();
            MarkUnconfirmedWriteOffsOwnershipInterrupted();
            // A released lock is not taken back during an EGAIS send. The draft has already
            // changed together with the write-off, so the loss is only logged and the lock-lost
            // message follows below.
            if (newOwnerTerminalId == null && isSendingToEgais)
            {
                deps.Log.Value.Warn($"The released inventarisation draft is not reloaded by terminal '{lockOwnerTerminalId}': the lock was lost while sending the inventarisation to EGAIS. "
                    + "Inventarised products are already removed from the draft together with the write-off, the window will be closed.");
            }
            else if (newOwnerTerminalId == null)
            {
                // Returns when the draft was reloaded and its message is shown. Otherwise the
                // owner found during the attempt is used, and it may still be null.
                if (TryReloadDraftAfterLockReleased(out Guid? currentOwnerTerminalId))
                {
                    return;
                }
                newOwnerTerminalId = currentOwnerTerminalId;
            }

            string message;
            // Null means no known owner, so the generic lock-lost text is used. Otherwise the
            // message names the terminal that took the lock over.
            if (newOwnerTerminalId == null)
            {
                deps.Log.Value.Warn($"Inventarisation draft lock is lost by terminal '{lockOwnerTerminalId}': the lock is released or was not renewed for too long. "
                    + "Showing the lock lost message and closing the window without saving. Unconfirmed input on the screen is discarded.");
                message = UIResources.InventarisationLockLost;
            }
            else
            {
                string terminalName = GetTerminalName(newOwnerTerminalId);
                deps.Log.Value.Warn($"Inventarisation was taken over by terminal '{terminalName}' ({newOwnerTerminalId}) from terminal '{lockOwnerTerminalId}'. "
                    + "Showing the takeover message and closing the window without saving. Unconfirmed input on the screen is discarded.");
                message = string.Format(UIResources.InventarisationLockTakenByOtherTerminal, terminalName);
            }
            // OK is the only way out of this popup, and it closes the window, so nothing is saved
            // after the loss.
            ShowLockPopup(new OkMessageViewModel(UIResources.Inventarisation, message, () =>
            {
                deps.Log.Value.Info("User closed the inventarisation lock lost message. Closing the inventarisation window.");
                DisposeAndClose();
            }, false));
        }

        private void ShowLockPopup(OkMessageViewModel popup)
        {
            // PopupContent goes through null before the new popup is set, so whatever was shown,
            // such as a waiting popup, is removed first.
            PopupContent = null;
            PopupContent = popup;
        }

        /// <summary>
        /// Блокировка освобождена: забирает её обратно и перезагружает черновик.
        /// </summary>
        /// <returns>true – черновик перезагружен, показано сообщение о перезагрузке</returns>
        private bool TryReloadDraftAfterLockReleased(out Guid? currentOwnerTerminalId)
        {
            // Null by default. It is set only when another terminal is found to own the lock, or
            // after a failed reacquire.
            currentOwnerTerminalId = null;
            var lockItem = TryGetInventarisationDraftLock();
            Guid? ownerTerminalId = lockItem?.TerminalId;
            // Another terminal already holds the lock, so the draft is not reloaded. That owner is
            // handed back so the closing message can name it.
            if (ownerTerminalId.HasValue && ownerTerminalId.Value != Guid.Empty && ownerTerminalId.Value != lockOwnerTerminalId)
            {
                currentOwnerTerminalId = ownerTerminalId;
                deps.Log.Value.Warn($"Inventarisation draft lock of terminal '{lockOwnerTerminalId}' is lost and is now held by terminal '{ownerTerminalId}': the draft is not reloaded.");
                return false;
            }
            // Read from the lock record before the lock is taken back. The message uses it to name
            // the terminal that last changed the draft.
            Guid? draftLastChangedByTerminalId = lockItem?.DraftLastChangedByTerminalId;
            try
            {
                // Tries to take the lock back for this terminal under the current user's name. Any
                // status other than Acquired leaves the window to be closed.
                var status = deps.InventarisationDraftDbOperations.Value.TryAcquireInventarisationDraftLock(lockOwnerTerminalId, GetCurrentUserName());
                if (status != InventarisationDraftLockAcquireStatus.Acquired)
                {
                    // Reads the owner again for the closing message. A failed read gives null, and
                    // the generic lock-lost text is shown.
                    currentOwnerTerminalId = TryGetInventarisationDraftLock()?.TerminalId;
                    deps.Log.Value.Warn($"Terminal '{lockOwnerTerminalId}' could not take the released inventarisation draft lock back (result: {status}, "
                        + $"owner: '{(currentOwnerTerminalId?.ToString() ?? "unknown")}'). The draft is not reloaded.");
                    return false;
                }
                deps.Log.Value.Warn($"Inventarisation draft lock of terminal '{lockOwnerTerminalId}' was taken over and then released by terminal "
                    + $"'{(draftLastChangedByTerminalId?.ToString() ?? "unknown")}'. "
                    + "The lock is taken back; the screen state is stale and is replaced with the current draft. Unsaved input on the screen is discarded.");
                // The draft is reloaded before the watcher is restarted. isLockLost stays true, so
                // a loss reported by the new watcher goes to the deferral branch until the user
                // confirms.
                ReloadDraftAfterLockReleased();
                StartWatchingLockOwner(lockOwnerTerminalId);
            }
            catch (Exception e)
            {
                // A failure during the reacquire or the reload returns false, and the caller shows
                // the lock-lost message and closes the window.
                deps.Log.Value.Error($"Failed to take the released inventarisation draft lock back by terminal '{lockOwnerTerminalId}' and reload the draft. The window will be closed.", e);
                return false;
            }

            // The variant without a terminal is used when the last changer is unknown, is
            // Guid.Empty, or is this terminal itself. Otherwise the last changer is named through
            // GetTerminalName.
            string message = draftLastChangedByTerminalId == null
                || draftLastChangedByTerminalId.Value == Guid.Empty
                || draftLastChangedByTerminalId.Value == lockOwnerTerminalId
                    ? UIResources.InventarisationDraftReloadedAfterOtherTerminalWithoutTerminal
                    : string.Format(UIResources.InventarisationDraftReloadedAfterOtherTerminal, GetTerminalName(draftLastChangedByTerminalId));
            // These two flags make HandleInventarisationLockLost defer any further loss instead of
            // replacing this popup. The stale deferred loss is cleared first.
            isReloadConfirmationPending = true;
            lockLostWhileReloadConfirmation = (false, null);
            ShowLockPopup(new OkMessageViewModel(UIResources.Inventarisation, message, OnReloadedDraftConfirmed, false));
            return true;
        }

        private void OnReloadedDraftConfirmed()
        {
            // Both flags are cleared before a deferred loss is replayed. Otherwise
            // HandleInventarisationLockLost would defer the loss again or ignore it.
            isReloadConfirmationPending = false;
            isLockLost = false;
            var (lockLostAgain, newOwnerTerminalId) = lockLostWhileReloadConfirmation;
            lockLostWhileReloadConfirmation = (false, null);
            // On a loss that happened during the message, the postponed question about unavailable
            // products is dropped, because the window will close or reload again.
            if (lockLostAgain)
            {
                unavailableProductsAfterReload = null;
                deps.Log.Value.Info($"User confirmed the reloaded inventarisation draft on terminal '{lockOwnerTerminalId}', but the lock was lost again meanwhile. Handling the loss.");
                HandleInventarisationLockLost(newOwnerTerminalId);
                return;
            }
            deps.Log.Value.Info($"User confirmed the reloaded inventarisation draft on terminal '{lockOwnerTerminalId}'. Work continues.");
            ResolveUnconfirmedWriteOffs(true);
            ResetScanned();
            // The postponed question is taken and cleared in one step, so it is asked at most
            // once.
            var unavailableProducts = unavailableProductsAfterReload;
            unavailableProductsAfterReload = null;
            // Asks only when ReloadDraftAfterLockReleased found products that are unavailable.
            if (unavailableProducts.HasValue)
            {
                deps.Log.Value.Info($"Asking about {unavailableProducts.Value.Item1.Count} unavailable product(s) of the reloaded draft: "
                    + $"{string.Join(", ", unavailableProducts.Value.Item2)}.");
                AskAboutUnavailableDraftProducts(unavailableProducts.Value.Item1, unavailableProducts.Value.Item2, null, false);
            }
            // Any write-off result kept from before the reload is shown after the other questions
            // are opened.
            ShowUnconfirmedWriteOffResultIfAny();
        }

        private void ReloadDraftAfterLockReleased()
        {
            // Clears editing state, the selection, the bottle volumes and the message tied to the
            // old screen, so nothing from the stale view survives the reload.
            IsAddProduct = false;
            IsEditProductBottles = false;
            SelectedProduct = null;
            BottleVolumes.Clear();
            ReSumBottlesCount(true);
            OperationMessage = null;
            // The list of products already confirmed as unavailable is cleared too, so the
            // reloaded draft is checked from the start.
            unavailableProductsAfterReload = null;
            confirmedUnavailableProductIds.Clear();
            var draftDbOperations = deps.InventarisationDraftDbOperations.Value;
            var draftProducts = draftDbOperations.GetInventarisationDraftProducts();
            // An empty draft shows the start screen instead of an empty product list.
            if (!draftProducts.Any())
            {
                InventariseProducts.Clear();
                IsShowInventariseProducts = false;
                deps.Log.Value.Info("The reloaded inventarisation draft is empty: showing the start screen.");
                return;
            }
            // Rebuilds the product list from the draft's products and bottles. The call returns
            // the ids and names of products that are no longer available.
            var (unavailableProductIds, unavailableProductNames) = LoadProductsFromDraft(draftProducts, draftDbOperations.GetInventarisationDraftBottles(), false);
            // The question about unavailable products cannot appear now, because the reload
            // message is about to be shown. It is stored and asked in OnReloadedDraftConfirmed.
            if (unavailableProductIds.Any())
            {
                unavailableProductsAfterReload = (unavailableProductIds, unavailableProductNames);
                deps.Log.Value.Info("The unavailable products question for the reloaded draft is postponed until the user confirms the reload message.");
            }
        }

        #endregion
    }
}
