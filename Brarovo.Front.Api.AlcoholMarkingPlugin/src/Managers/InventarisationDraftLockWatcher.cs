namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Managers
{
    using System;
    using System.Threading;

    using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;

    using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers;

    /// <inheritdoc cref="IInventarisationDraftLockWatcher"/>
    public sealed class InventarisationDraftLockWatcher : IInventarisationDraftLockWatcher, IDisposable
    {
        /// <summary>
        /// Renewal runs every 5 s, so OutageLogAfterChecks is 5 * 60 / 5 = 60 checks.
        /// </summary>
        internal const int PollIntervalSeconds = 5;

        /// <summary>Через сколько минут без подтверждённого продления пишется строка отвала.</summary>
        internal const int OutageLogDelayMinutes = 5;

        /// <summary>Сколько проверок с неподтверждённой арендой до строки про перерыв связи с главным: 5 минут = 60 проверок, округляется вниз.</summary>
        internal const int OutageLogAfterChecks = OutageLogDelayMinutes * 60 / PollIntervalSeconds;

        private readonly IInventarisationDraftLockWatcherDependencies deps;

        private Timer pollTimer;
        private Guid currentTerminalId;
        private Action<Guid?> onEvicted;
        private bool isEvictionHandled;
        /// <summary>
        /// Set to 1 while a check runs and back to 0 in its finally; it is changed only through
        /// Interlocked.
        /// </summary>
        private int isCheckInProgress;
        private int checksWithoutRenewal;
        private volatile bool isOutageLogged;
        private volatile bool isOutageConnectionLoss;
        private volatile bool isOutageLoggedByWindow;
        private Func<bool> takeUserActivity;
        private bool hasPendingUserActivity;
        private Action<bool> onMainTerminalConnectionChanged;
        private volatile bool isMainTerminalUnavailable;
        /// <summary>
        /// Incremented by both Start and Stop, so a check that began in an earlier session sees a
        /// different value when its remote call returns.
        /// </summary>
        private int sessionVersion;

        /// <inheritdoc cref="IInventarisationDraftLockWatcher"/>
        public InventarisationDraftLockWatcher(IInventarisationDraftLockWatcherDependencies deps)
        {
            this.deps = deps ?? throw new ArgumentNullException(nameof(deps));
        }

        /// <inheritdoc/>
        public void Start(Guid currentTerminalId, Action<Guid?> onLockLost, Func<bool> takeUserActivity, Action<bool> onMainTerminalConnectionChanged)
        {
            // A second Start while polling is ignored, and the new terminal id and callbacks are
            // not taken.
            if (pollTimer != null)
            {
                deps.Log.Value.Info("Inventarisation draft lock polling is already running, the start request is ignored.");
                return;
            }

            // Bumped before the fields are overwritten, so a renewal still in flight from the
            // previous session discards its result.
            Interlocked.Increment(ref sessionVersion);

            this.currentTerminalId = currentTerminalId;
            this.onEvicted = onLockLost;
            this.takeUserActivity = takeUserActivity;
            this.onMainTerminalConnectionChanged = onMainTerminalConnectionChanged;
            this.isMainTerminalUnavailable = false;
            this.hasPendingUserActivity = false;
            this.isEvictionHandled = false;
            Interlocked.Exchange(ref checksWithoutRenewal, 0);
            this.isOutageLogged = false;
            this.isOutageConnectionLoss = false;
            this.isOutageLoggedByWindow = false;

            try
            {
                // The first check comes one interval after Start, not immediately. If creating the
                // timer throws, pollTimer stays null, so checks return at once and a later Start
                // is not ignored.
                this.pollTimer = new Timer(
                    _ => CheckLockOwnerOnce(),
                    null,
                    TimeSpan.FromSeconds(PollIntervalSeconds),
                    TimeSpan.FromSeconds(PollIntervalSeconds));

                deps.Log.Value.Info(
                    $"Inventarisation draft lock polling started for terminal '{currentTerminalId}' with interval {PollIntervalSeconds} s " +
                    $"(user activity reporting: {(takeUserActivity == null ? "off" : "on")}).");
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error("Error while starting inventarisation draft lock polling: " + ex.Message, ex);
            }
        }

        /// <inheritdoc/>
        public void ReportMainTerminalUnavailable()
        {
            // With the flag already set, the next connection failure is not treated as an outage
            // start, so the window is not notified again. The 60th check writes no outage line
            // either; the next answered renewal clears both flags.
            this.isOutageLoggedByWindow = true;
            this.isMainTerminalUnavailable = true;
        }

        /// <inheritdoc/>
        public void Stop()
        {
            try
            {
                // Stop without a running timer still bumps the session and writes the plain stop
                // line.
                Interlocked.Increment(ref sessionVersion);
                pollTimer?.Dispose();
                pollTimer = null;
                onEvicted = null;
                takeUserActivity = null;
                onMainTerminalConnectionChanged = null;

                if (isOutageLogged)
                {
                    isOutageLogged = false;
                    // For example, 84 checks give 84 * 5 / 60 = 7 min. The result is never below
                    // 5.
                    var downMinutes = Math.Max(PollIntervalSeconds, Volatile.Read(ref checksWithoutRenewal) * PollIntervalSeconds / OutageLogAfterChecks);
                    deps.Log.Value.Info($"Inventarisation draft lock polling stopped while the lock had not been renewed for ~{downMinutes} min: the restore is not tracked anymore.");
                }
                else
                {
                    deps.Log.Value.Info("Inventarisation draft lock polling stopped.");
                }
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error("Error while stopping inventarisation draft lock polling: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Одна проверка: продлевает аренду черновика инвентаризации на главном терминале.
        /// Если главный отказал в продлении, то аренду забрал другой терминал: продление останавливается,
        /// а окну передаётся владелец аренды.
        /// Ошибки продления (главный недоступен, сбой сервера) не считаются отбором, их только считают: после
        /// примерно 5 мин без продления пишется одна строка отвала, а когда продление возобновляется, —
        /// строка Info о восстановлении с итогом "ещё владеет/больше не владеет". Итоги проверок в лог не пишутся.
        /// </summary>
        internal void CheckLockOwnerOnce()
        {
            // Timer callbacks can still arrive after an eviction or after Stop; they do nothing.
            if (isEvictionHandled || pollTimer == null)
            {
                return;
            }

            // Проверка может идти дольше интервала таймера: пока главный отвечает на продление, таймер снова
            // вызывает проверку. Параллельную проверку не начинают, а считают её проверкой без продления.
            if (Interlocked.CompareExchange(ref isCheckInProgress, 1, 0) != 0)
            {
                // An overlapping call counts as a check without renewal, with no error.
                CountCheckWithoutRenewal(null);
                return;
            }

            try
            {
                // Taken before the remote call, so later steps can tell whether Stop or a new
                // Start happened meanwhile.
                var session = Volatile.Read(ref sessionVersion);
                var terminalId = currentTerminalId;
                bool isLockOwned;

                try
                {
                    // Activity is OR-ed in, so activity taken during failed renewals is kept. It
                    // is cleared only after a renewal in the same session gets an answer.
                    hasPendingUserActivity |= TakeUserActivity();
                    using (ExternalOperationsCallerHelper.BeginBackgroundCalls())
                    {
                        isLockOwned = deps.InventarisationDraftDbOperations.Value.RenewInventarisationDraftLock(terminalId, hasPendingUserActivity);
                    }

                    if (IsSessionChanged(session, terminalId, "renewal"))
                    {
                        return;
                    }

                    // Накопленная активность доставлена вместе с продлением; при ошибке она остаётся до следующей проверки.
                    hasPendingUserActivity = false;
                }
                catch (Exception ex) when (IsSessionChanged(session, terminalId, $"failed renewal ({ex.Message})"))
                {
                    // The filter runs before the general catch, so a failure that arrives after
                    // the session changed is neither counted nor reported to the window.
                    return;
                }
                catch (Exception ex)
                {
                    // Only the first connection failure of an outage notifies the window. Other
                    // errors, such as a server fault, are only counted.
                    var isOutageStart = MainTerminalConnectionHelper.IsMainTerminalUnavailable(ex) && !isMainTerminalUnavailable;
                    if (isOutageStart)
                    {
                        isMainTerminalUnavailable = true;
                    }
                    CountCheckWithoutRenewal(ex);
                    if (isOutageStart)
                    {
                        NotifyMainTerminalConnectionChanged(false);
                    }

                    return;
                }

                // Any answered renewal, even a refused one, resets the counter of checks without
                // renewal.
                LogRenewalRestoredIfOutageLogged(isLockOwned);
                if (isMainTerminalUnavailable)
                {
                    isMainTerminalUnavailable = false;
                    isOutageLoggedByWindow = false;
                    // О восстановлении связи окну сообщают только при подтверждённой аренде.
                    if (isLockOwned)
                    {
                        // When the lock is refused, the window hears about the loss through the
                        // lock-lost callback instead.
                        NotifyMainTerminalConnectionChanged(true);
                    }
                }

                if (isLockOwned)
                {
                    return;
                }

                // Владельца читают отдельным вызовом только для сообщения; если чтение не удалось, владелец неизвестен.
                var ownerId = TryGetLockOwnerTerminalId();

                // Reading the owner is a second remote call, so the session is checked again.
                if (IsSessionChanged(session, terminalId, "lock loss"))
                {
                    return;
                }

                // Отбор отмечают до остановки, чтобы следующие срабатывания таймера его не обрабатывали.
                isEvictionHandled = true;
                deps.Log.Value.Warn($"Inventarisation draft lock is lost by terminal '{currentTerminalId}' (the main terminal rejected the renewal). " +
                                    $"Current owner: '{ownerId?.ToString() ?? "none" }'. Renewal is stopped, the inventarisation window handles the loss.");
                // Captured before Stop, because Stop sets onEvicted to null. The callback runs
                // while isCheckInProgress is still 1.
                var onLockLost = onEvicted;
                Stop();
                onLockLost?.Invoke(ownerId);
            }
            finally
            {
                Interlocked.Exchange(ref isCheckInProgress, 0);
            }
        }

        /// <summary>Считает проверку без подтвержденного продления и по пороговым значениям пишет строку отвала.</summary>
        /// <param name="error">Ошибка продления: <see langword="null"/> означает, что предыдущее продление еще выполняется.</param>
        private void CountCheckWithoutRenewal(Exception error)
        {
            // The outage line is written only on the exact 60th consecutive check, about 5
            // minutes. Later checks pass by until a successful renewal or Start resets the
            // counter.
            if (Interlocked.Increment(ref checksWithoutRenewal) != OutageLogAfterChecks)
            {
                return;
            }

            // Перерыв связи уже отметило окно: строку отвала не дублируют.
            if (isOutageLoggedByWindow)
            {
                // If the window already reported the outage, isOutageLogged stays false, so no
                // restore line follows either.
                return;
            }

            // Пока предыдущее продление ещё идёт, признак обрыва связи берётся из уже известного состояния главного.
            var isConnectionLoss = error == null ? isMainTerminalUnavailable : MainTerminalConnectionHelper.IsMainTerminalUnavailable(error);
            // Stored so that the restore line uses the same wording as the outage line.
            isOutageConnectionLoss = isConnectionLoss;
            isOutageLogged = true;
            if (isConnectionLoss)
            {
                var errorPart = error == null
                    ? "the renewal is still waiting for the answer of the main terminal"
                    : "Error: " + error.Message.TrimEnd('.');
                deps.Log.Value.Warn(
                    $"No connection to the main terminal for {OutageLogDelayMinutes} minutes: the inventarisation draft lock of terminal '{currentTerminalId}' " +
                    $"is not renewed. The lock is kept; user actions are not delivered meanwhile, so after the idle timeout without delivered actions another " +
                    $"terminal may take the inventarisation over (with confirmation). Nothing more is logged until the connection is restored. {errorPart}.");
            }
            else if (error == null)
            {
                deps.Log.Value.Warn(
                    $"Inventarisation draft lock of terminal '{currentTerminalId}' is not renewed for {OutageLogDelayMinutes} minutes: the previous renewal " +
                    "is still in progress (slow connection to the main terminal?). The lock is kept; user actions are not delivered meanwhile, so after the " +
                    "idle timeout without delivered actions another terminal may take the inventarisation over (with confirmation). Nothing more is logged until the renewal is restored.");
            }
            else
            {
                deps.Log.Value.Error(
                    $"Failed to renew the inventarisation draft lock of terminal '{currentTerminalId}' for {OutageLogDelayMinutes} minutes. " +
                    "The lock is kept; user actions are not delivered meanwhile, so after the idle timeout without delivered actions another terminal may " +
                    "take the inventarisation over (with confirmation). Nothing more is logged until the renewal is restored. " + $"Error: {error.Message}", error);
            }
        }

        /// <summary>По успешному продлению сбрасывает счётчик; если отвал был отмечен, дописывает его восстановление.</summary>
        /// <param name="isLockOwned">Результат восстановленного продления - записана ли аренда этого терминала.</param>
        private void LogRenewalRestoredIfOutageLogged(bool isLockOwned)
        {
            // Reset on every answered renewal, even when no outage line was written.
            var unconfirmedChecks = Interlocked.Exchange(ref checksWithoutRenewal, 0);
            isOutageLoggedByWindow = false;
            if (!isOutageLogged)
            {
                return;
            }

            isOutageLogged = false;
            var downMinutes = Math.Max(PollIntervalSeconds, unconfirmedChecks * PollIntervalSeconds / OutageLogAfterChecks);
            var lockPart = $"The terminal {(isLockOwned ? "still owns" : "no longer owns")} the inventarisation draft lock.";
            // Строка восстановления соответствует строке отвала: связь с главным или только скорость продления.
            if (isOutageConnectionLoss)
            {
                deps.Log.Value.Info($"Connection to the main terminal is restored after ~{downMinutes} min without renewal " +
                                    $"(terminal '{currentTerminalId}'). {lockPart}");
            }
            else
            {
                deps.Log.Value.Info($"Inventarisation draft lock renewal is restored after ~{downMinutes} min " +
                                    $"(terminal '{currentTerminalId}'). {lockPart}");
            }

            // Cleared only after the restore line, because it selects that line's wording.
            isOutageConnectionLoss = false;
        }

        /// <summary>
        /// Сменилась ли сессия наблюдения с момента начала проверки: окно закрыли/переоткрыли, а главный ответил уже после.
        /// В этом случае результат проверки игнорируется — он относится к уже прекращённой аренде или к новой сессии.
        /// </summary>
        /// <param name="session">Срез <see cref="sessionVersion"/>, взятый в начале проверки.</param>
        /// <param name="terminalId">Терминал, аренду которого проверяли в этой сессии.</param>
        /// <param name="resultDescription">Описание возвращённого результата для строки лога.</param>
        private bool IsSessionChanged(int session, Guid terminalId, string resultDescription)
        {
            if (Volatile.Read(ref sessionVersion) == session)
            {
                return false;
            }

            deps.Log.Value.Info($"The result of the inventarisation draft lock {resultDescription} for terminal '{terminalId}' is ignored: " +
                                "the inventarisation window was closed or reopened while the main terminal was answering.");
            return true;
        }

        /// <summary>Передаёт окну инвентаризации смену состояния главного терминала (<paramref name="isAvailable"/> - он снова отвечает или отвечать перестал).</summary>
        private void NotifyMainTerminalConnectionChanged(bool isAvailable)
        {
            // Read once into a local, because Stop may set the field to null from another thread.
            var callback = onMainTerminalConnectionChanged;
            if (callback == null)
            {
                return;
            }

            try
            {
                callback(isAvailable);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Failed to notify the inventarisation window that the connection to the main terminal is " +
                                     $"{(isAvailable ? "restored" : "lost")}: {ex.Message}", ex);
            }
        }

        /// <summary>Возвращает признак активности пользователя, собранный окном; сбой окна не прерывает продление.</summary>
        private bool TakeUserActivity()
        {
            var takeActivity = takeUserActivity;
            if (takeActivity == null)
            {
                return false;
            }

            try
            {
                return takeActivity();
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Failed to read user activity in the inventarisation window of terminal '{currentTerminalId}'. " +
                                     $"The renewal is sent without user activity. Error: {ex.Message}", ex);
                return false;
            }
        }

        /// <summary>
        /// Читает владельца записи блокировки в отдельном вызове (для сообщения о потере). Возвращает его, только если это
        /// другой терминал; при пустом владельце или сбое чтения — <see langword="null"/>.
        /// </summary>
        private Guid? TryGetLockOwnerTerminalId()
        {
            try
            {
                using (ExternalOperationsCallerHelper.BeginBackgroundCalls())
                {
                    var lockEntity = deps.InventarisationDraftDbOperations.Value.GetInventarisationDraftLock();
                    var ownerId = lockEntity?.TerminalId;
                    // An empty id or this terminal's own id is reported as an unknown owner, that
                    // is, null.
                    return ownerId.HasValue && ownerId.Value != Guid.Empty && ownerId.Value != currentTerminalId
                        ? ownerId
                        : null;
                }
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Failed to read the owner of the inventarisation draft lock: {ex.Message}", ex);
                return null;
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            try
            {
                // Dispose is the same as Stop plus a log line; its exceptions are logged, not
                // thrown.
                Stop();
                deps.Log.Value.Info("InventarisationDraftLockWatcher disposed.");
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error("Error while disposing InventarisationDraftLockWatcher: " + ex.Message, ex);
            }
        }
    }
}
