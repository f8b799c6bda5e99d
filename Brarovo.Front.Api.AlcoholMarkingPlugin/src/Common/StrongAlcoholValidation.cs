/*
 * Decides whether strong alcohol can be added by first asking the bottling store for an opened
 * excise stamp date and then whether enough volume remains, with no size given.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    internal static class StrongAlcoholValidation
    {
        internal static bool IsValidDataToAddStrongAlcohol(
            Guid productId,
            decimal neededVolume,
            bool useVolumeIntoCocktails,
            IOpenForBottlingDbOperations openForBottlingDb)
        {
            var exciseStampOpenDateTime =
                openForBottlingDb.GetExciseStampOpenedDate(productId, null, useVolumeIntoCocktails);

            // With no opened date the result is false and volume is never checked.
            if (exciseStampOpenDateTime == null)
                return false;

            var enoughVolume = openForBottlingDb
                .IsEnoughVolume(productId, null, neededVolume, useVolumeIntoCocktails);

            return enoughVolume;
        }
    }
}
