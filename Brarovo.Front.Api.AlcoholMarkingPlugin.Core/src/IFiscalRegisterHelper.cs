/*
 * Contract for building formatted mark-and-attribute strings from a mark code, an amount and a
 * refund flag, and for switching the status tags in such a string to their refund form.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    public interface IFiscalRegisterHelper
    {
        string GetFormattedCommodityMarkAndAttributesDraughtBeer(
            string ffd12MarkCode,
            string commodityMark,
            decimal   amount,
            bool isRefund);

        string GetFormattedGtinAndAttributesForCommonMark(
            string ffd12MarkCode,
            string gtin,
            decimal amount,
            bool    isRefund);

        string ReplaceStatusTagsToRefund(string formattedMarkDataAndAttributes);
    }
}
