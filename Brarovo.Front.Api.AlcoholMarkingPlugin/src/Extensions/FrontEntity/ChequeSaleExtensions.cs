/*
 * Creates a new ChequeSale with the same constructor values and settable properties as the given
 * one. A null source throws ArgumentNullException.
 */
using System;
using Brarovo.Front.Api.Data.Device.Tasks;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity
{
    internal static class ChequeSaleExtensions
    {
        public static ChequeSale Clone(this ChequeSale chequeSale)
        {
            if (chequeSale is null) throw new ArgumentNullException(nameof(chequeSale));

            // Only Ffd12 gets a new Ffd12ChequeSaleData object, built from its six values, or
            // stays null. KzChequeSaleData, UkraineChequeSaleData, UzChequeSaleData and every
            // other value are assigned directly, so any reference-type object among them is shared
            // by the source and the copy. Any ChequeSale member not listed in this initializer
            // keeps its default value in the copy.
            return new ChequeSale(chequeSale.Name, chequeSale.Code, chequeSale.Price, chequeSale.Amount, chequeSale.GuestName, chequeSale.Section, chequeSale.Vat, chequeSale.DiscountSum, chequeSale.IncreaseSum, chequeSale.Sum, chequeSale.TaxId, chequeSale.TransferType)
                   {
                       IsTaxable = chequeSale.IsTaxable,
                       Comment = chequeSale.Comment,
                       CommodityCode = chequeSale.CommodityCode,
                       CommodityMark = chequeSale.CommodityMark,
                       Discount = chequeSale.Discount,
                       Increase = chequeSale.Increase,
                       ItemCategory = chequeSale.ItemCategory,
                       Contractor = chequeSale.Contractor,
                       GtinCode = chequeSale.GtinCode,
                       ProductId = chequeSale.ProductId,
                       TaricCode = chequeSale.TaricCode,
                       Ffd12 = chequeSale.Ffd12 is null ? null : new Ffd12ChequeSaleData(chequeSale.Ffd12.MarkingCode, chequeSale.Ffd12.Status, chequeSale.Ffd12.IsFractionalAmount, chequeSale.Ffd12.AmountNumerator, chequeSale.Ffd12.AmountDenominator, chequeSale.Ffd12.Unit),
                       KzChequeSaleData = chequeSale.KzChequeSaleData,
                       UkraineChequeSaleData = chequeSale.UkraineChequeSaleData,
                       UzChequeSaleData = chequeSale.UzChequeSaleData,
                       IsCalculated = chequeSale.IsCalculated,
                       IsSplitVat = chequeSale.IsSplitVat
                   };
        }
    }
}
