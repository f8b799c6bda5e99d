namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Interfaces
{
    /// <summary>
    /// Marks what a call to an outside service can end in: a result or a failure.
    /// </summary>
    public interface ICallerResult
    {
    }
}
