namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results.Interfaces
{
    /// <summary>
    /// Marks what a post to the transport module ends in: UtmOkResult, UtmQueryFilterResult or
    /// UtmExceptionResult.
    /// </summary>
    public interface IUtmResult
    {
    }
}
