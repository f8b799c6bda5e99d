using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface ILocalReturnVolumeDbOperations
    {
        IReadOnlyCollection<ILocalReturnVolumeEntityItem> GetLocalReturnVolumes();
        void AddLocalReturnVolumes(IReadOnlyCollection<ILocalReturnVolumeEntityItem> entityItems);
        /// <summary>
        /// Volumes are whole ints, matching CocktailsVolume on the entity. params allows any number
        /// of products.
        /// </summary>
        void UpdateLocalReturnVolumes(params (Guid ProductId, int Volume)[] productVolumes);
        void DeleteLocalReturnVolumes(params Guid[] productIds);
    }
}
