/*
 * Declares cocktail-volume handling for cheques. One method derives a product list from the unsent
 * products, using order, device, cheque time and refund flag. The other processes refund volumes,
 * with each sale-data entry paired with its own full-refund flag.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    public interface ICocktailVolumeProcessor
    {
        List<StrongAlcoholProduct> GetUnReturnedCocktailProducts(List<StrongAlcoholProduct> unsentProducts, Guid orderId, Guid deviceId, DateTime chequeDateTime, bool isRefund);
        void ProcessRefundVolumes(List<(IOrderSaleDataEntityItem orderSaleData, bool isFullRefund)> orderSaleDataRefund, Guid orderId, List<StrongAlcoholProduct> unsentProducts);
    }
}
