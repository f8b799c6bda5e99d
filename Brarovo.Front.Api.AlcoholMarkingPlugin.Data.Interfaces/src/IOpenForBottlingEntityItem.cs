/*
 * A stored opened bottle for one excise stamp. It has separate nullable volumes for the bottle,
 * cocktails and closed orders, plus the UTM, front and server flags.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface IOpenForBottlingEntityItem : IDbEntity
    {
        Guid Id { get; set; }
        Guid ProductId { get; set; }
        string Name { get; set; }
        string ExciseStamp { get; set; }
        string Ean { get; set; }
        DateTime? OpeningDate { get; set; }
        decimal? Volume { get; set; }
        decimal? CocktailsVolume { get; set; }
        decimal? VolumeInClosedOrder { get; set; }
        bool IsActiveInUtm { get; set; }
        bool IsActiveInFront { get; set; }
        DateTime? LastOperationDate { get; set; }
        bool IsSentToServer { get; set; }
    }
}
