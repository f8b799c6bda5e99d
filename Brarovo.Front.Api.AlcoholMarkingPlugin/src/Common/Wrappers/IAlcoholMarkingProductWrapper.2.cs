/*
 * Declares a wrapper around AlcoholMarkingProduct: Original returns the wrapped instance, and
 * settable members cover raw product id and SKU, tap name, sale item and optional size, litres per
 * portion, comment, a nullable expiration and product type.
 */
using System;
using Brarovo.Front.Api.Data.DataTransferObjects;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
	public interface IAlcoholMarkingProductWrapper
	{
		AlcoholMarkingProduct Original { get; }

		Guid RawProductId { get; set; }
		string RawProductSku { get; set; }
		string NameOnTap { get; set; }
		Guid SaleItemId { get; set; }
		Guid? SaleItemSizeId { get; set; }
		decimal LitresInPortion { get; set; }
		string Comment { get; set; }
		long? ExpirationDate { get; set; }
		string ProductType { get; set; }
	}
}
