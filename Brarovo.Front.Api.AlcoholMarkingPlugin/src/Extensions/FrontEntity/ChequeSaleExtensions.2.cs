/*
 * Makes a field-by-field copy of a cheque sale line by passing its constructor values back into a
 * new ChequeSale and copying the settable properties. The Ffd12 marking data is the only nested
 * object rebuilt through its own constructor. The Kz, Ukraine and Uz data are assigned as they
 * are.
 */
#region Imports

using System;
using Brarovo.Front.Api.Data.Device.Tasks;

#endregion

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity
{
    internal static class ChequeSaleExtensions
    {
        #region Public methods

        public static ChequeSale Clone(this ChequeSale chequeSale)
        {
            // A null source throws at once instead of producing an empty sale.
            if (chequeSale == null)
                throw new ArgumentNullException(nameof(chequeSale));

            // A property that appears neither in this constructor call nor in the initializer
            // keeps whatever value the ChequeSale constructor gives it in the copy. Keep both
            // lists in step with ChequeSale. A null Ffd12 stays null; otherwise its marking code,
            // status, fractional amount parts and unit are passed to a new instance.
            return new ChequeSale(
                chequeSale.Name,
                chequeSale.Code,
                chequeSale.Price,
                chequeSale.Amount,
                chequeSale.GuestName,
                chequeSale.Section,
                chequeSale.Vat,
                chequeSale.DiscountSum,
                chequeSale.IncreaseSum,
                chequeSale.Sum,
                chequeSale.TaxId,
                chequeSale.TransferType)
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
                Ffd12 = chequeSale.Ffd12 == null
                    ? null
                    : new Ffd12ChequeSaleData(
                        chequeSale.Ffd12.MarkingCode,
                        chequeSale.Ffd12.Status,
                        chequeSale.Ffd12.IsFractionalAmount,
                        chequeSale.Ffd12.AmountNumerator,
                        chequeSale.Ffd12.AmountDenominator,
                        chequeSale.Ffd12.Unit),
                KzChequeSaleData = chequeSale.KzChequeSaleData,
                UkraineChequeSaleData = chequeSale.UkraineChequeSaleData,
                UzChequeSaleData = chequeSale.UzChequeSaleData,
                IsCalculated = chequeSale.IsCalculated,
                IsSplitVat = chequeSale.IsSplitVat
            };
        }

        #endregion
    }
}
