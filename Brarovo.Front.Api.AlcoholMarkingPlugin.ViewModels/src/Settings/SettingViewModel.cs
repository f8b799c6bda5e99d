/*
 * Holds plugin settings as init-only properties, so each value can be set only while the object is
 * initialized and stays fixed afterward.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings;
using System.ComponentModel;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings
{
    public sealed class SettingViewModel : ImmutableObject, ISettingViewModel
    {
        public string Inn { get; init; }

        public string Kpp { get; init; }

        public string FiasId { get; init; }

        public string Certificate { get; init; }

        /// <summary>
        /// The period and the storage limit are kept as strings, so no parsing or range check
        /// happens here.
        /// </summary>
        public string ChestnyZnakDataExchangePeriodMinutes { get; init; }

        public string StorageDaysLimit { get; init; }

        public string ChestnyZnakAddressV3 { get; init; }

        public string ChestnyZnakAddressV4 { get; init; }

        public bool UseVersionWithLoadTTK { get; init; }

        public bool IsDiscountUseForRounding { get; init; }

        /// <summary>
        /// This class does not tie the name to IsDiscountUseForRounding; each is set on its own.
        /// </summary>
        public string DiscountForRoundingName { get; init; }
    }
}
