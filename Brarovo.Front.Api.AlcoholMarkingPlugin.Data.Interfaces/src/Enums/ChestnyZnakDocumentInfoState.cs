namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums
{
    /// <summary>
    /// Values are positional; the user-facing text maps Empty to the same string as New. The
    /// aliases are the same states as named by the exchange, the storage and the views; new
    /// states are added before them.
    /// </summary>
    public enum ChestnyZnakDocumentInfoState
    {
        New,
        CreatedSuccessful,
        CreatedUnsuccessful,
        CheckNotOk,
        CheckOk,
        Empty,
        Cancelled,
        CancelErrorState,
        ResponseMoreOneHour,
        RecreateDocumentRequestMode,

        CreateState = New,
        BeforeSend = New,
        None = New,
        CreateDocumentRequestMode = New,
        CheckState = CreatedSuccessful,
        Sent = CreatedSuccessful,
        Sended = CreatedSuccessful,
        ErroredState = CreatedUnsuccessful,
        Error = CreatedUnsuccessful,
        DocumentError = CreatedUnsuccessful,
        CheckFailedState = CheckNotOk,
        ConnectionError = CheckNotOk,
        DocumentRejected = CheckNotOk,
        CheckOkState = CheckOk,
        Finished = CheckOk,
        Completed = CheckOk,
        NoSalesHavePerformed = Empty,
        Unknown = Empty,
        CancelState = Cancelled,
        ManuallyResolved = Cancelled,
        LocalError = Cancelled
    }
}
