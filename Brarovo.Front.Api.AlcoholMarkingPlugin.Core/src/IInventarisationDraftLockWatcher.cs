using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    /// <summary>
    /// Keeps the inventarisation draft lock of this terminal renewed while the inventarisation
    /// window is open, and reports when the lock is lost or the main terminal stops answering.
    /// </summary>
    public interface IInventarisationDraftLockWatcher
    {
        void Start(Guid currentTerminalId, Action<Guid?> onLockLost, Func<bool> takeUserActivity, Action<bool> onMainTerminalConnectionChanged);

        void ReportMainTerminalUnavailable();

        void Stop();
    }
}
