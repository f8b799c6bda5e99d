/*
 * Holds strong alcohol settings as values that can be set only in an object initializer, covering
 * identifiers, sale time control and check switches; none of them can change after the object is
 * created.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.StrongAlcohol;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.StrongAlcohol
{
    public sealed class StrongAlcoholSettingsViewModel : ImmutableObject, IStrongAlcoholSettingsViewModel
    {
        public string FsrarId { get; init; }
        public string UtmAddress { get; init; }
        public bool IsCocktailsByTechCard { get; init; }
        public bool IsNeedStrongAlcoholSaleByTimeControl { get; init; }
        /// <summary>
        /// The notification timings are whole minutes held as int, while SaleTimeControlSpan below
        /// stays as text with no parsing here.
        /// </summary>
        public int SaleTimeNotificationInMinutes { get; init; }
        public int SaleTimeNotificationPeriodicityInMinutes { get; init; }
        public string SaleTimeControlSpan { get; init; }
        public bool IsCheckExciseStampActivityInUtm { get; init; }
        public bool IsCheckExciseStampActivityInFront { get; init; }
        public bool IsShowProductsWithoutDishes { get; init; }
        public bool IsAutoSyncNomenclature { get; init; }
        public bool IsUseVolumeNotifications { get; init; }
    }
}
