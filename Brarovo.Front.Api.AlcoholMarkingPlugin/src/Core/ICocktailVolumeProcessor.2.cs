/*
 * Declares cocktail volume handling for an order. One method returns a StrongAlcoholProduct list
 * built from the unsent products, given the order, device, cheque time and refund flag. The other
 * processes refund sale items, each paired with an IsMark flag, against those unsent products.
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
		void ProcessRefundVolumes(List<(IOrderSaleDataEntityItem Item, bool IsMark)> orderSaleDataRefund, Guid orderId, List<StrongAlcoholProduct> unsentProducts);
	}
}
