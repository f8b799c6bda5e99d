/*
 * Declares storage of sale rows as a contract with no logic. Rows are fetched for one order id or
 * all at once and added as items. Otherwise they are addressed by Guid ids when volumes are
 * changed, when rows are removed or when rows are flagged as sent.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface IOrderSaleDataDbOperations
    {
        IList<IOrderSaleDataEntityItem> GetOrderSaleData(Guid orderId);
        IList<IOrderSaleDataEntityItem> GetAllOrderSaleData();
        void AddOrderSaleData(IReadOnlyCollection<IOrderSaleDataEntityItem> orderSaleDataEntityItems);
        /// <summary>
        /// Updates are keyed by row id. Volumes are ints.
        /// </summary>
        void UpdateOrderSaleData(IReadOnlyCollection<(Guid Id, int ClosedVolume, int CocktailsVolume)> orderSaleDataEntityItems);
        void RemoveOrderSaleData(IReadOnlyCollection<Guid> orderSaleDataIds);
        void SetSentToServerData(IReadOnlyCollection<Guid> entityIds);
    }
}
