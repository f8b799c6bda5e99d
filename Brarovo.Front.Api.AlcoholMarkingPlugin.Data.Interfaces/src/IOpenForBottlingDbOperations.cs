/*
 * Storage operations for opened strong-alcohol bottles, tracked by excise stamp. They cover
 * opening, checking and changing volumes, blocking volumes used in closed orders or cocktails, and
 * the UTM, front and server flags.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface IOpenForBottlingDbOperations
    {
        IList<IOpenForBottlingEntityItem> GetAllOpenForBottlingProducts();
        void RemoveOpenForBottling(IReadOnlyCollection<Guid> bottleIds);
        /// <summary>
        /// Each tuple pairs an excise stamp with a volume, and lastOperationDate is optional; the
        /// cocktail variant below takes the same shape.
        /// </summary>
        void BlockStrongAlcoholClosedOrderVolumes(IReadOnlyList<(string exciseStamp, decimal volumeInClosedOrder)> volumesIntoClosedOrder, DateTime? lastOperationDate);
        void BlockStrongAlcoholCocktailVolumes(IReadOnlyList<(string exciseStamp, decimal volumeInCocktail)> volumesIntoCocktails, DateTime? lastOperationDate);
        /// <summary>
        /// All three filters default to null, so callers pass only the ones they have, and the
        /// result may be null.
        /// </summary>
        DateTime? GetExciseStampOpenedDate(Guid? productId = null, string exciseStamp = null, bool? isCocktailsVolume = null);
        /// <summary>
        /// One call takes a list of excise stamps but a single EAN, opening date and volume for all
        /// of them.
        /// </summary>
        void AddOpenForBottling(Guid productId, string productName, List<string> exciseStamps, string ean, DateTime openingDate, decimal volume);
        IList<IMenuItemProductInfoEntityItem> GetStrongAlcoholMenuItemProductInfos();
        bool IsEnoughVolume(Guid productId, string exciseStamp, decimal volume, bool isCocktailsVolume);
        void ChangeExciseStampVolume(string exciseStamp, decimal volume);
        /// <summary>
        /// Unlike ChangeExciseStampVolume, this also sets the product id and name for the stamp.
        /// </summary>
        void ChangeExciseStampVolumeAndProduct(Guid productId, string name, string exciseStamp, decimal volume);
        IList<IMenuItemProductInfoEntityItem> GetCocktailLiquorMenuItemProductInfos();
        /// <summary>
        /// Each of these three calls sets one bool to the same value for every listed stamp.
        /// </summary>
        void UpdateExciseStampsAvailabilityInUtm(IReadOnlyCollection<string> exciseStamps, bool isActiveInUtm);
        void UpdateExciseStampsAvailabilityInFront(IReadOnlyCollection<string> exciseStamps, bool isActiveInFront);
        void UpdateExciseStampsIsSentToServer(IReadOnlyCollection<string> exciseStamps, bool isSentToServer);
    }
}
