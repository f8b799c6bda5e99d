/*
 * Holds draught beer settings as values that can be set only in an object initializer, covering
 * identifiers, exchange addresses and feature switches; none of them can change after the object
 * is created.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.DraughtBeer;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.DraughtBeer
{
    public sealed class DraughtBeerSettingsViewModel : ImmutableObject, IDraughtBeerSettingsViewModel
    {
        public string Inn { get; init; }
        public string Kpp { get; init; }
        public string FiasId { get; init; }
        public string Certificate { get; init; }
        /// <summary>
        /// The exchange period and the storage limit are kept as text, not numbers. Any conversion
        /// happens outside this class.
        /// </summary>
        public string ChestnyZnakDataExchangePeriodMinutes { get; init; }
        public string StorageDaysLimit { get; init; }
        public string ChestnyZnakAddressV3 { get; init; }
        public string ChestnyZnakAddressV4 { get; init; }
        public bool UseVersionWithLoadTTK { get; init; }
        public bool IsDiscountUseForRounding { get; init; }
        public string DiscountForRoundingName { get; init; }
        public bool IsUseKegExpirationToChestnyZnak { get; init; }
        public bool IsShowProductsWithoutDishes { get; init; }
        public bool IsAutoSyncNomenclature { get; init; }
        public bool IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak { get; init; }
    }
}
