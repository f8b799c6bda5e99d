namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    /// <summary>
    /// Marks the entities stored in the plug-in's database.
    /// </summary>
    public interface IDbEntity
    {
    }
}
