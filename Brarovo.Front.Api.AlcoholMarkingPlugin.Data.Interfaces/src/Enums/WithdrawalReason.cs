namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums
{
    /// <summary>
    /// Each reason has a registry code in GetChestnyZnakString; a new member without a case there
    /// throws.
    /// </summary>
    public enum WithdrawalReason
    {
        /// <summary>
        /// Упаковка.
        /// </summary>
        Packing,

        /// <summary>
        /// Использование в собственном производстве (кроме производства лекарств и табака).
        /// </summary>
        ProductionUse,

        /// <summary>
        /// Розничная продажа.
        /// </summary>
        Retail,

        /// <summary>
        /// Розничная продажа (пива).
        /// </summary>
        SaleInRetail = Retail,
        SaleBeer = Retail,

        /// <summary>
        /// Names the withdrawal screen's list gives the same three reasons.
        /// </summary>
        VolumetricAccounting = Packing,
        PivoNaRazlivVKeg = ProductionUse,
        MeatProductsInBag = Retail,

        /// <summary>
        /// The reason for which the withdrawal screen hides ShoesAndSlippers.
        /// </summary>
        Furs = 3
    }
}
