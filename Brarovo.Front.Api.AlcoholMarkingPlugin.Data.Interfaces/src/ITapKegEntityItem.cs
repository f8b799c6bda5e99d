/*
 * A stored tap with its name. Its keg fields are nullable, so a tap can exist with no keg on it.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface ITapKegEntityItem : IDbEntity
    {
        Guid Id { get; set; }
        string Name { get; set; }
        Guid? ProductId { get; set; }
        string CommodityMark { get; set; }
        DateTime? DateTime { get; set; }
        int? Expiration { get; set; }
        decimal? Volume { get; set; }
    }
}
