namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    /// <summary>
    /// Reads and checks mark codes, excise stamps, EAN and GTIN codes (BarcodeHelper in the plug-in).
    /// </summary>
    public interface IBarcodeHelper
    {
        string GetIdentificationCodeFromMarkCode(string mark);
        string GetGtinFromMarkCode(string mark);
        bool IsExciseStampValid(string mark);
        bool IsEanValid(string mark);
        bool CheckMarkPrefix(string mark, out string gtin);
        string AddLeadingZeroToGtinIfNeed(string code);
        bool IsGtinValid(string gtin);
        bool TryGetNormalizedGtin(string code, out string normalizedGtin);
    }
}
