/*
 * Computes a position's total volume (count times portion), a price per liter from the position
 * sum, the sum that liter price actually yields, and the leftover amount that does not divide
 * evenly.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers
{
    public static class BeerPricingHelper
    {
        public static (decimal VolumeSum, decimal LiterPrice, decimal EffectivePriceForPosition, decimal Remainder) CalculateVolumeSumAndLiterPrice(
            decimal dishCount,
            decimal portionVolume,
            decimal positionSum)
        {
            var volumeSum = System.Math.Round(dishCount * portionVolume, Constants.LitersDecimals, System.MidpointRounding.AwayFromZero);
            // Division by a zero volumeSum throws DivideByZeroException; the Floor result times
            // volume can fall short of positionSum, and that gap is returned as Remainder.
            var literPrice = (positionSum / volumeSum).Floor(Constants.MoneyDecimals);
            var effectivePositionSum = System.Math.Round(volumeSum * literPrice, Constants.MoneyDecimals, System.MidpointRounding.AwayFromZero);
            var remainder = positionSum - effectivePositionSum;

            return (volumeSum, literPrice, effectivePositionSum, remainder);
        }
    }
}
