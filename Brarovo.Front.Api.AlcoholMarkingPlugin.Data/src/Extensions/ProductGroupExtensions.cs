/*
 * Maps a ProductGroup value to its display name from UIResources, as an extension method on the
 * enum.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions
{
    /// <summary>
    /// Методы расширения для работы с видами продукции.
    /// </summary>
    public static class ProductGroupExtensions
    {
        /// <summary>
        /// Возвращает название вида продукции.
        /// </summary>
        public static string GetUserString(this ProductGroup state)
        {
            // Each listed case assigns userString and the default throws, so userString is always
            // set when the return is reached.
            string userString;
            // Only these nine groups have a display name. Any other ProductGroup value throws
            // ArgumentOutOfRangeException instead of returning null or an empty string.
            switch (state)
            {
                // Each case reads the UIResources property of the same name. A ProductGroup member
                // added later needs its own case here, or it falls to the default and throws.
                case ProductGroup.Beer:
                    userString = UIResources.Beer;
                    break;
                case ProductGroup.NonAlcoholicBeer:
                    userString = UIResources.NonAlcoholicBeer;
                    break;
                case ProductGroup.Milk:
                    userString = UIResources.Milk;
                    break;
                case ProductGroup.Water:
                    userString = UIResources.Water;
                    break;
                case ProductGroup.SoftDrinks:
                    userString = UIResources.SoftDrinks;
                    break;
                case ProductGroup.Parfum:
                    userString = UIResources.Parfum;
                    break;
                case ProductGroup.Clothes:
                    userString = UIResources.Clothes;
                    break;
                case ProductGroup.Wheelchairs:
                    userString = UIResources.Wheelchairs;
                    break;
                case ProductGroup.Tyres:
                    userString = UIResources.Tyres;
                    break;
                default:
                    // The unmatched value is passed as the actual value, so it appears in the
                    // exception. The message argument is null.
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }

            return userString;
        }
    }
}
