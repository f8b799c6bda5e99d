using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface ILocalReturnVolumeEntityItem : IDbEntity
    {
        Guid Id { get; set; }
        /// <summary>
        /// A whole-number volume, unlike the decimal volumes of opened bottles.
        /// </summary>
        int CocktailsVolume { get; set; }
        Guid ProductId { get; set; }
    }
}
