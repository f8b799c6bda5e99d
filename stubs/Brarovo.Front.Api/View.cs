// Stand-in for the host SDK (Brarovo.Front.Api): results of the host's input dialogs and transfer objects it hands to plug-ins.
namespace Brarovo.Front.Api.Data.View
{
    public interface IInputDialogResult
    {
    }

    public sealed class StringInputDialogResult : IInputDialogResult
    {
        public StringInputDialogResult(string result)
        {
            Result = result;
        }

        public string Result { get; }
    }

    public sealed class BarcodeInputDialogResult : IInputDialogResult
    {
        public BarcodeInputDialogResult(string barcode)
        {
            Barcode = barcode;
        }

        public string Barcode { get; }
    }

    public sealed class NumberInputDialogResult : IInputDialogResult
    {
        public NumberInputDialogResult(int number)
        {
            Number = number;
        }

        public int Number { get; }
    }

    public enum InputDialogTypes
    {
        Number,
        Numeric
    }
}

namespace Brarovo.Front.Api.Data.DataTransferObjects
{
    using System;

    /// <summary>
    /// A product of the alcohol marking nomenclature the office keeps for the plug-in.
    /// </summary>
    public class AlcoholMarkingProduct
    {
        public AlcoholMarkingProduct(Guid rawProductId, string rawProductSku, string nameOnTap, Guid saleItemId, Guid? saleItemSizeId,
            decimal litresInPortion, string comment, long? expirationDate, string productType)
        {
            RawProductId = rawProductId;
            RawProductSku = rawProductSku;
            NameOnTap = nameOnTap;
            SaleItemId = saleItemId;
            SaleItemSizeId = saleItemSizeId;
            LitresInPortion = litresInPortion;
            Comment = comment;
            ExpirationDate = expirationDate;
            ProductType = productType;
        }

        public Guid RawProductId { get; }
        public string RawProductSku { get; }
        public string NameOnTap { get; }
        public Guid SaleItemId { get; }
        public Guid? SaleItemSizeId { get; }
        public decimal LitresInPortion { get; }
        public string Comment { get; }

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public long? ExpirationDate { get; }

        /// <summary>
        /// DRAUGHT_BEER, LIQUOR, COCKTAIL_LIQUOR, COCKTAIL_DRAUGHT_BEER, PACKED_BEER, …
        /// </summary>
        public string ProductType { get; }
    }
}
