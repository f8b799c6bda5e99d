/*
 * Exposes a settable view over an AlcoholMarkingProduct: the wrapped instance through Original,
 * plus read-write product, sale item, portion and expiry fields. ExpirationDate is a nullable
 * long, not a DateTime.
 */
using Brarovo.Front.Api.Data.DataTransferObjects;
using System;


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
