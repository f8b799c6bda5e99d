namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums
{
    /// <summary>
    /// Values are positional; the user-facing text maps Empty to the same string as New.
    /// </summary>
    public enum ChestnyZnakDocumentInfoState
    {
        New,
        CreatedSuccessful,
        CreatedUnsuccessful,
        CheckNotOk,
        CheckOk,
        Empty,
        Cancelled
    }
}
