namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums
{
    /// <summary>
    /// Each member needs a case in GetUserString, or that method throws.
    /// </summary>
    public enum EgaisSendState
    {
        WaitingForChecking,
        EgaisWriteOffActCreated,
        EgaisWriteOffActNotCreated,
        CreatingEgaisWriteOffActCancelled
    }
}
