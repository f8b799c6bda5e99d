/*
 * Declares string constants whose values match their field names exactly, grouped by blank lines
 * into taps, amounts, config, documents and keg alcohol products.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations
{
    /// <summary>
    /// Because these are const fields, their values are copied into every assembly compiled against
    /// them, so a changed value takes effect there only after that assembly is rebuilt.
    /// </summary>
    public static class ExternaPluginOperationNames
    {
        public const string AddTap = "AddTap";
        public const string RemoveTap = "RemoveTap";
        public const string EditTapName = "EditTapName";
        public const string AddKegOnTap = "AddKegOnTap";
        public const string RemoveKegFromTap = "RemoveKegFromTap";
        public const string GetAllTaps = "GetAllTaps";
        public const string GetTapById = "GetTapById";

        public const string AddAmount = "AddAmount";
        public const string RemoveAmount = "RemoveAmount";
        public const string GetAllAmounts = "GetAllAmounts";

        public const string GetConfig = "GetConfig";
        public const string SaveConfig = "SaveConfig";

        public const string GetAllDocuments = "GetAllDocuments";
        public const string GetDocumentsByCommodityMark = "GetDocumentsByCommodityMark";

        public const string GetAllKegAlcoholProducts = "GetAllKegAlcoholProducts";
        public const string UpdateKegAlcoholProducts = "UpdateKegAlcoholProducts";
    }
}
