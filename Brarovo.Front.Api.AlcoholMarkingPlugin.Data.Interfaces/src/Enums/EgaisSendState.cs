namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums
{
    /// <summary>
    /// Each member needs a case in GetUserString, or that method throws. The aliases after the
    /// states are the same states as named by the storage, the write-off manager and the views.
    /// </summary>
    public enum EgaisSendState
    {
        WaitingForChecking,
        EgaisWriteOffActCreated,
        EgaisWriteOffActNotCreated,
        CreatingEgaisWriteOffActCancelled,

        BeforeSend = WaitingForChecking,
        NoNeedToSend = WaitingForChecking,
        None = WaitingForChecking,
        CreationCompletedInEgais = EgaisWriteOffActCreated,
        DataBase = EgaisWriteOffActNotCreated,
        Error = EgaisWriteOffActNotCreated,
        CreationCancelledInEgais = CreatingEgaisWriteOffActCancelled
    }
}
