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
        Retail
    }
}
