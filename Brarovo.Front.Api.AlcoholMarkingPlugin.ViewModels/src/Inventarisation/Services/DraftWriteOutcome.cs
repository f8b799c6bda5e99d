namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services
{
    /// <summary>
    /// Outcome of a draft write together with a human-readable description of the attempted operation (for logs/messages).
    /// </summary>
    internal readonly record struct DraftWriteOutcome(DraftWriteResult Result, string Operation);
}
