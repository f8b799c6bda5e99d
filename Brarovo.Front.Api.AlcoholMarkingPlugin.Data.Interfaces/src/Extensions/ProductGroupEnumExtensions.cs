/*
 * Maps each ProductGroup value to a fixed lower-case string through one switch-based extension
 * method that keeps no state between calls.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions
{
    public static class ProductGroupEnumExtensions
    {
        /// <summary>
        /// Returns the lower-case group code. Changing a string changes the value produced for
        /// every caller. Groups without a case throw ArgumentOutOfRangeException.
        /// </summary>
        public static string GetChestnyZnakString(this ProductGroup productGroup)
        {
            switch (productGroup)
            {
                case ProductGroup.Beer:
                    return "beer";
                case ProductGroup.SoftDrinks:
                    return "softdrinks";
                case ProductGroup.Water:
                    return "water";
                case ProductGroup.Milk:
                    return "milk";
                case ProductGroup.NonAlcoholicBeer:
                    // This is the only string here that is not simply the enum name lower-cased,
                    // so the mapping cannot be replaced by lower-casing ToString().
                    return "nabeer";
                case ProductGroup.Parfum:
                    return "parfum";
                case ProductGroup.Clothes:
                    return "clothes";
                case ProductGroup.Wheelchairs:
                    return "wheelchairs";
                case ProductGroup.Tyres:
                    return "tyres";
                default:
                    // The exception carries the parameter name and the unmatched value, with a
                    // null message.
                    throw new ArgumentOutOfRangeException(nameof(productGroup), productGroup, null);
            }
        }
    }
}
