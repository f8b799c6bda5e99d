namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums
{
    public enum InventarisationDraftLockAcquireStatus
    {
        Acquired = 0,
        /// <summary>
        /// Both held values mean the lock was not taken. They differ only by whether the holder is
        /// active. The other names are the ones the storage and the inventarisation screen use.
        /// </summary>
        HeldByActiveTerminal = 1,
        HeldByIdleTerminal = 2,

        OwnerIsWriting = HeldByActiveTerminal,
        HeldByEditingTerminal = HeldByActiveTerminal,
        AlreadyEditedOnOtherTerminal = HeldByActiveTerminal,
        OwnerAppearsToBeGone = HeldByIdleTerminal,
        HeldByOtherTerminal = HeldByIdleTerminal,
        CanTakeOverIdleLock = HeldByIdleTerminal
    }
}
