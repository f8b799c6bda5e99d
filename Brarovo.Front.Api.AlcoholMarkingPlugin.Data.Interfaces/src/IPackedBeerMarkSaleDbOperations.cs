/*
 * Stores packed-beer sales, reads all of them or only those for EGAIS, removes an order's sales,
 * and sets one EGAIS send state on the listed records.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface IPackedBeerMarkSaleDbOperations
    {
        List<IPackedBeerMarkSaleEntityItem> GetAllPackedBeerMarkSales();
        List<IPackedBeerMarkSaleEntityItem> GetPackedBeerMarkSalesSendToEgais();
        /// <summary>
        /// amount is a whole-number count of units sold.
        /// </summary>
        void CreatePackedBeerMarkSales(Guid productId, DateTime saleDateTime, Guid orderId, string cafeSessionNumber, int amount);
        void RemovePackedBeerMarksByOrderId(Guid orderId);
        void UpdateBeerMarkSaleEgaisSendState(List<Guid> documentIds, Enums.EgaisSendState egaisSendState);
    }
}
