using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Dto;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations
{
    public interface IStrongAlcoholDataOperations
    {
        /// <summary>
        /// Takes zero or more product ids through params.
        /// </summary>
        void ActualizeIsActiveInFrontExciseStamps(params Guid[] productIds);

        /// <summary>
        /// The strong-alcohol products set up for opening for bottling. Null when the FSRAR id or
        /// the UTM address is not set or no product is set up; errorMessages then holds every
        /// reason.
        /// </summary>
        List<IStrongAlcoholProductForBottling> GetOpenForBottlingData(out ICollection<string> errorMessages);
    }
}
