namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common
{
    /// <summary>
    /// Rounding of volumes (litres, to the millilitre) and money (to the kopeck).
    /// </summary>
    public static class Constants
    {
        public const int LitersDecimals = 3;
        public const int MoneyDecimals = 2;
    }
}
