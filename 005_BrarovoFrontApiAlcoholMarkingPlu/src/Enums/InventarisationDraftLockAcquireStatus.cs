namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums
{
    public enum InventarisationDraftLockAcquireStatus
    {
        Acquired = 0,
        /// <summary>
        /// Both held values mean the lock was not taken. They differ only by whether the holder is
        /// active.
        /// </summary>
        HeldByActiveTerminal = 1,
        HeldByIdleTerminal = 2
    }
}
