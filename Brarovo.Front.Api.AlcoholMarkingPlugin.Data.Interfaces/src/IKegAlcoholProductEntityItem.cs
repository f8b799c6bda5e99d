/*
 * A stored product id in the keg product list that UpdateKegAlcoholProducts changes.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface IKegAlcoholProductEntityItem : IDbEntity
    {
        Guid ProductId { get; set; }
    }
}
