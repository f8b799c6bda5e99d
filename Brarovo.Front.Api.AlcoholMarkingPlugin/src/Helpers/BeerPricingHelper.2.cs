/*
 * Splits a position sum into a per-liter price. The poured volume is rounded, the price per liter
 * is floored from sum over volume, and whatever that floored price leaves of the sum is returned
 * as the residual.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using static Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common.Constants;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers
{
    internal static class BeerPricingHelper
    {
        public static (decimal volumeSum, decimal literSum, decimal literSumFloor, decimal residual) CalculateVolumeSumAndLiterPrice(
            decimal dishCount, decimal portionVolume, decimal positionSum)
        {
            decimal volumeSum = Math.Round(dishCount * portionVolume, LitersDecimals, MidpointRounding.AwayFromZero);
            // A rounded volume of zero makes this decimal division throw DivideByZeroException.
            decimal literSum = (positionSum / volumeSum).Floor(MoneyDecimals);
            decimal literSumFloor = Math.Round(volumeSum * literSum, MoneyDecimals, MidpointRounding.AwayFromZero);
            decimal residual = positionSum - literSumFloor;
            return
                new ValueTuple<decimal, decimal, decimal, decimal>(volumeSum, literSum, literSumFloor, residual);
        }
    }
}
