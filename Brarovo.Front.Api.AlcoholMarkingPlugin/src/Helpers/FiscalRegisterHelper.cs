/*
 * Builds the text a fiscal register gets for a marked receipt line: the optional ffd12MarkCode,
 * then "###", then tag:value attributes joined by "|||". The draught beer builder and the common
 * mark builder differ only in the GTIN source, the unit and the product status. The attributes
 * after the amount are the same constants in both. ReplaceStatusTagsToRefund later turns the sale
 * status inside such a string into its refund status, which works because the status attribute is
 * always followed by a separator.
 */
using System;
using System.Globalization;
using System.Text;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers
{
    //https://apidoc.chestnyznak.ru/feature/fields/extended-receipt-details.html

    public sealed class FiscalRegisterHelper : IFiscalRegisterHelper
    {
        /// <summary>
        /// Only BarcodeHelper is read from it, and only by the draught beer builder.
        /// </summary>
        private readonly IFiscalRegisterHelperDependencies deps;
        /// <summary>
        /// Framing of the output: "###" splits the mark code from the attributes, "|||" splits the
        /// attributes, and ":" splits each tag from its value.
        /// </summary>
        private const string AttributesDataChar = "###";
        private const string AttributesSeparator = "|||";
        private const string AttributeAndTagSeparator = ":";
        private const string DataAttributeFormat = "dd.MM.yyyy";
        private const string GtinTag = "2000";
        private const string AmountTag = "1023";
        private const string UnitTag = "2108";
        private const string UnitLiters = "41";
        private const string UnitAmount = "0"; //штучный товар, только для прослойной маркировки
        /// <summary>
        /// Sale and refund statuses form pairs: measured 2 becomes 4 and piece 1 becomes 3 on
        /// refund, and ReplaceStatusTagsToRefund depends on exactly these pairs.
        /// </summary>
        private const string ProductStatusTag = "2110";
        private const string PieceProductStatus = "1"; //Штучный товар, только для прослойной маркировки
        private const string MeasuredProductStatus = "2"; //Весовой товар. код статуса товара в версии 1.20
        private const string PieceProductStatusRefund = "3"; //Штучный товар, только для прослойной маркировки
        private const string MeasuredProductStatusRefund = "4"; //Весовой товар. код статуса товара в версии 1.20 в случае осуществления возврата товара
        private const string FoivIdTag = "1262";
        private const string FoivId = "030";
        private const string FoundationDocumentDataTag = "1263";
        /// <summary>
        /// Written with DataAttributeFormat, so as two-digit day, two-digit month and four-digit
        /// year. It is a readonly field because a DateTime cannot be a const.
        /// </summary>
        private readonly DateTime foundationDocumentData = new DateTime(2022, 3, 26);
        private const string FoundationDocumentDocumentNumberTag = "1264";
        private const string FoundationDocumentDocumentNumber = "477";
        private const string IndustrialPropsValueTag = "1265";
        private const string IndustrialPropsValue = "mode=horeca";

        public FiscalRegisterHelper(IFiscalRegisterHelperDependencies deps)
        {
            this.deps = deps;
        }

        /// <summary>
        /// For draught beer the unit is liters and the status is measured, or its refund pair when
        /// isRefund is set. The amount uses the invariant culture, so 0.5m gives "0.5", and a
        /// decimal keeps its scale, so 1.50m gives "1.50". With a null or empty ffd12MarkCode the
        /// result starts directly with "###".
        /// </summary>
        public string GetFormattedCommodityMarkAndAttributesDraughtBeer(string ffd12MarkCode, string commodityMark, decimal amount, bool isRefund)
        {
            var strBuilder = new StringBuilder();

            if (!string.IsNullOrEmpty(ffd12MarkCode))
                strBuilder.Append(ffd12MarkCode);

            strBuilder.Append(AttributesDataChar);

            // Only the out value of CheckMarkPrefix becomes the GTIN attribute; its return value
            // is not used.
            deps.BarcodeHelper.Value.CheckMarkPrefix(commodityMark, out var markWithoutPrefix);
            strBuilder.Append(JoinAttributeAndValue(GtinTag, markWithoutPrefix));
            strBuilder.Append(AttributesSeparator);

            strBuilder.Append(JoinAttributeAndValue(UnitTag, UnitLiters));
            strBuilder.Append(AttributesSeparator);

            strBuilder.Append(JoinAttributeAndValue(ProductStatusTag, !isRefund ? MeasuredProductStatus : MeasuredProductStatusRefund));
            strBuilder.Append(AttributesSeparator);

            strBuilder.Append(JoinAttributeAndValue(AmountTag, amount.ToString(CultureInfo.InvariantCulture)));
            strBuilder.Append(AttributesSeparator);

            strBuilder.Append(JoinAttributeAndValue(FoivIdTag, FoivId));
            strBuilder.Append(AttributesSeparator);

            strBuilder.Append(JoinAttributeAndValue(FoundationDocumentDataTag, foundationDocumentData.ToString(DataAttributeFormat)));
            strBuilder.Append(AttributesSeparator);

            strBuilder.Append(JoinAttributeAndValue(FoundationDocumentDocumentNumberTag, FoundationDocumentDocumentNumber));
            strBuilder.Append(AttributesSeparator);

            // The last attribute has no trailing separator, while the status attribute always has
            // one.
            strBuilder.Append(JoinAttributeAndValue(IndustrialPropsValueTag, IndustrialPropsValue));

            return strBuilder.ToString();
        }

        /// <summary>
        /// Same layout as the draught beer builder, but gtin goes in unchanged, the unit is
        /// UnitAmount and the status comes from the piece pair. Example: mark code "M", gtin "G",
        /// amount 2, no refund gives "M###2000:G|||2108:0|||2110:1|||1023:2|||" followed by the
        /// four fixed attributes.
        /// </summary>
        public string GetFormattedGtinAndAttributesForCommonMark(string ffd12MarkCode, string gtin, decimal amount, bool isRefund)
        {
            var strBuilder = new StringBuilder();

            if (!string.IsNullOrEmpty(ffd12MarkCode))
                strBuilder.Append(ffd12MarkCode);

            strBuilder.Append(AttributesDataChar);

            strBuilder.Append(JoinAttributeAndValue(GtinTag, gtin));
            strBuilder.Append(AttributesSeparator);

            strBuilder.Append(JoinAttributeAndValue(UnitTag, UnitAmount));
            strBuilder.Append(AttributesSeparator);

            strBuilder.Append(JoinAttributeAndValue(ProductStatusTag, !isRefund ? PieceProductStatus : PieceProductStatusRefund));
            strBuilder.Append(AttributesSeparator);

            strBuilder.Append(JoinAttributeAndValue(AmountTag, amount.ToString(CultureInfo.InvariantCulture)));
            strBuilder.Append(AttributesSeparator);

            strBuilder.Append(JoinAttributeAndValue(FoivIdTag, FoivId));
            strBuilder.Append(AttributesSeparator);

            strBuilder.Append(JoinAttributeAndValue(FoundationDocumentDataTag, foundationDocumentData.ToString(DataAttributeFormat)));
            strBuilder.Append(AttributesSeparator);

            strBuilder.Append(JoinAttributeAndValue(FoundationDocumentDocumentNumberTag, FoundationDocumentDocumentNumber));
            strBuilder.Append(AttributesSeparator);

            strBuilder.Append(JoinAttributeAndValue(IndustrialPropsValueTag, IndustrialPropsValue));

            return strBuilder.ToString();
        }

        /// <summary>
        /// Measured is replaced before piece. Neither refund status equals the other sale status,
        /// so "2110:2|||" ends as "2110:4|||" and "2110:1|||" ends as "2110:3|||" in either order.
        /// </summary>
        public string ReplaceStatusTagsToRefund(string formattedMarkDataAndAttributes)
        {
            var formattedData = ReplaceStatusTagToRefund(formattedMarkDataAndAttributes, MeasuredProductStatus, MeasuredProductStatusRefund);

            return ReplaceStatusTagToRefund(formattedData, PieceProductStatus, PieceProductStatusRefund);
        }

        /// <summary>
        /// Replaces every occurrence of the status tag with productStatus and its trailing
        /// separator. A string without that text comes back unchanged, and a null string throws
        /// NullReferenceException.
        /// </summary>
        public string ReplaceStatusTagToRefund(string formattedMarkDataAndAttributes, string productStatus, string productStatusRefund)
        {
            var stringForReplace = new StringBuilder();
            var attributeProductStatusStart = stringForReplace.Append(JoinAttributeAndValue(ProductStatusTag, productStatus));
            attributeProductStatusStart.Append(AttributesSeparator);

            var replacedString = new StringBuilder();
            var attributeProductStatusEnd = replacedString.Append(JoinAttributeAndValue(ProductStatusTag, productStatusRefund));
            attributeProductStatusEnd.Append(AttributesSeparator);

            var returnStatus = formattedMarkDataAndAttributes.Replace(stringForReplace.ToString(), replacedString.ToString());

            return returnStatus;
        }

        static string JoinAttributeAndValue(string attribute, string value)
        {
            var strBuilder = new StringBuilder();
            strBuilder.Append(attribute);
            strBuilder.Append(AttributeAndTagSeparator);
            strBuilder.Append(value);
            return strBuilder.ToString();
        }

        static string EscapeSpecialCharacters(string field)
        {
            return field.Replace("\\", "\\\\")
                .Replace("#", "\\#")
                .Replace(":", "\\:")
                .Replace("|", "\\|");
        }
    }
}
