using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations
{
    public interface IStrongAlcoholDataOperations
    {
        /// <summary>
        /// Takes zero or more product ids through params.
        /// </summary>
        void ActualizeIsActiveInFrontExciseStamps(params Guid[] productIds);
    }
}
