/*
 * Builds the mark-and-attributes strings for fiscal register positions: an optional mark code, the
 * "###" marker, then tag:value pairs joined by "|||". Draught beer is written as a measured item
 * in liters, with its GTIN cut from the commodity mark. Other marks are written as piece items
 * with the GTIN passed in. Both layouts put the status pair in the middle, so
 * ReplaceStatusTagsToRefund can later swap sale statuses for refund statuses by plain string
 * replacement.
 */
using System;
using System.Globalization;
using System.Text;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers
{
    internal sealed class FiscalRegisterHelper : IFiscalRegisterHelper
    {
        private const string AttributesDataChar = "###";
        private const string AttributesSeparator = "|||";

        private const string AttributeAndTagSeparator = ":";

        /// <summary>
        /// Resolved from the container only on first use, which happens only in the draught beer
        /// method.
        /// </summary>
        private readonly Lazy<IBarcodeHelper> barcodeHelper = new Lazy<IBarcodeHelper>(() => ContainerService.Instance.Resolve<IBarcodeHelper>());

        private const string DataAttributeFormat = "dd.MM.yyyy";

        private const string GtinTag = "2000";

        private const string AmountTag = "1023";

        private const string UnitTag = "2108";
        private const string UnitLiters = "41";
        private const string UnitAmount = "0";

        private const string ProductStatusTag = "2110";
        private const string PieceProductStatus = "1"; // Штучный
        private const string MeasuredProductStatus = "2"; // Весовой
        private const string PieceProductStatusRefund = "3"; // Штучный
        private const string MeasuredProductStatusRefund = "4"; // Весовой

        private const string FoivIdTag = "1262";
        private const string FoivId = "030";

        private const string FoundationDocumentDataTag = "1263";
        /// <summary>
        /// Readonly instance value, written with DataAttributeFormat into the same tag in both
        /// layouts.
        /// </summary>
        private readonly DateTime foundationDocumentData = new DateTime(2022, 3, 26);

        private const string FoundationDocumentDocumentNumberTag = "1264";
        private const string FoundationDocumentDocumentNumber = "477";

        private const string IndustrialPropsValueTag = "1265";
        private const string IndustrialPropsValue = "mode=horeca";

        public string GetFormattedCommodityMarkAndAttributesDraughtBeer(string ffd12MarkCode, string commodityMark, decimal amount, bool isRefund)
        {
            StringBuilder markAndAttributes = new StringBuilder();

            // A null or empty mark code makes the string start directly with the "###" marker.
            if (!string.IsNullOrEmpty(ffd12MarkCode))
            {
                markAndAttributes.Append(ffd12MarkCode);
            }

            markAndAttributes.Append(AttributesDataChar);

            // The bool result is not checked. If the mark is shorter than 18 characters or its
            // prefix differs, gtin stays null and the pair is written as "2000:" with no value; a
            // null commodityMark throws NullReferenceException inside CheckMarkPrefix.
            barcodeHelper.Value.CheckMarkPrefix(commodityMark, out string gtin);
            markAndAttributes.Append(JoinAttributeAndValue(GtinTag, gtin));
            markAndAttributes.Append(AttributesSeparator);

            markAndAttributes.Append(JoinAttributeAndValue(UnitTag, UnitLiters));
            markAndAttributes.Append(AttributesSeparator);

            // A sale writes the measured status and a refund writes the measured refund status;
            // ReplaceStatusTagToRefund matches this same pair text.
            markAndAttributes.Append(JoinAttributeAndValue(ProductStatusTag, !isRefund ? MeasuredProductStatus : MeasuredProductStatusRefund));
            markAndAttributes.Append(AttributesSeparator);

            // Invariant culture keeps a dot as the decimal mark, and decimal keeps its scale, so
            // 0.500m is written as "1023:0.500".
            markAndAttributes.Append(JoinAttributeAndValue(AmountTag, amount.ToString(CultureInfo.InvariantCulture)));
            markAndAttributes.Append(AttributesSeparator);

            markAndAttributes.Append(JoinAttributeAndValue(FoivIdTag, FoivId));
            markAndAttributes.Append(AttributesSeparator);

            markAndAttributes.Append(JoinAttributeAndValue(FoundationDocumentDataTag, foundationDocumentData.ToString(DataAttributeFormat)));
            markAndAttributes.Append(AttributesSeparator);

            markAndAttributes.Append(JoinAttributeAndValue(FoundationDocumentDocumentNumberTag, FoundationDocumentDocumentNumber));
            markAndAttributes.Append(AttributesSeparator);

            // The last pair has no trailing separator, so the status pair, which is never last, is
            // always followed by "|||" as the replace methods expect.
            markAndAttributes.Append(JoinAttributeAndValue(IndustrialPropsValueTag, IndustrialPropsValue));
            return markAndAttributes.ToString();
        }
        
        /// <summary>
        /// Same layout as the draught beer method, but with unit value "0", the piece statuses and
        /// the GTIN used exactly as given.
        /// </summary>
        public string GetFormattedGtinAndAttributesForCommonMark(string ffd12MarkCode, string gtin, decimal amount, bool isRefund)
        {
            StringBuilder markAndAttributes = new StringBuilder();

            if (!string.IsNullOrEmpty(ffd12MarkCode))
            {
                markAndAttributes.Append(ffd12MarkCode);
            }

            markAndAttributes.Append(AttributesDataChar);
            markAndAttributes.Append(JoinAttributeAndValue(GtinTag, gtin));
            markAndAttributes.Append(AttributesSeparator);
            markAndAttributes.Append(JoinAttributeAndValue(UnitTag, UnitAmount));
            markAndAttributes.Append(AttributesSeparator);
            markAndAttributes.Append(JoinAttributeAndValue(ProductStatusTag, isRefund ? PieceProductStatusRefund : PieceProductStatus));
            markAndAttributes.Append(AttributesSeparator);
            markAndAttributes.Append(JoinAttributeAndValue(AmountTag, amount.ToString(CultureInfo.InvariantCulture)));
            markAndAttributes.Append(AttributesSeparator);
            markAndAttributes.Append(JoinAttributeAndValue(FoivIdTag, FoivId));
            markAndAttributes.Append(AttributesSeparator);
            markAndAttributes.Append(JoinAttributeAndValue(FoundationDocumentDataTag, foundationDocumentData.ToString(DataAttributeFormat)));
            markAndAttributes.Append(AttributesSeparator);
            markAndAttributes.Append(JoinAttributeAndValue(FoundationDocumentDocumentNumberTag, FoundationDocumentDocumentNumber));
            markAndAttributes.Append(AttributesSeparator);
            markAndAttributes.Append(JoinAttributeAndValue(IndustrialPropsValueTag, IndustrialPropsValue));
            
            return markAndAttributes.ToString();
        }

        /// <summary>
        /// Замена невозвратных статусов на статусы с возвратом в формате АТОЛ ФФД 1.2
        /// </summary>
        /// <param name="formattedMarkDataAndAttributes">Формат марки</param>
        public string ReplaceStatusTagsToRefund(string formattedMarkDataAndAttributes)
        {
            // Piece statuses are swapped first, then measured ones. No refund value equals a sale
            // value, so neither step undoes the other, and a string that already holds refund
            // statuses comes back unchanged.
            string markFormat = ReplaceStatusTagToRefund(formattedMarkDataAndAttributes, PieceProductStatus, PieceProductStatusRefund);
            return ReplaceStatusTagToRefund(markFormat, MeasuredProductStatus, MeasuredProductStatusRefund);
        }

        public string ReplaceStatusTagToRefund(string formattedMarkDataAndAttributes, string productStatus, string productStatusRefund)
        {
            StringBuilder productAttribute = new StringBuilder();
            // The pattern includes the trailing separator, so "2110:1" matches only as a whole
            // value and never as the start of a longer one.
            productAttribute = productAttribute.Append(JoinAttributeAndValue(ProductStatusTag, productStatus));
            productAttribute.Append(AttributesSeparator);

            StringBuilder productAttributeRefund = new StringBuilder();
            productAttributeRefund = productAttributeRefund.Append(JoinAttributeAndValue(ProductStatusTag, productStatusRefund));
            productAttributeRefund.Append(AttributesSeparator);

            // String.Replace is ordinal and swaps every occurrence, e.g. "2110:2|||" becomes
            // "2110:4|||" for measured values; if the pattern is absent, the input is returned as
            // is.
            return formattedMarkDataAndAttributes.Replace(productAttribute.ToString(), productAttributeRefund.ToString());
        }

        /// <summary>
        /// Joins the tag and value with a colon, e.g. ("2108", "41") gives "2108:41"; a null value
        /// leaves just "2108:".
        /// </summary>
        private static string JoinAttributeAndValue(string attribute, string value)
        {
            StringBuilder result = new StringBuilder();

            result.Append(attribute);
            result.Append(AttributeAndTagSeparator);
            result.Append(value);

            return result.ToString();
        }

        private static string EscapeSpecialCharacters(string field)
        {
            return field.Replace("\\", "\\\\").Replace("#", "\\#").Replace(AttributeAndTagSeparator, "\\:").Replace("|","\\|");
        }
    }
}
