/*
 * Translates the text product type on an alcohol marking product into the plugin's
 * AlcoholProductType enum. Each check compares the whole string ordinally and ignores case. So
 * "liquor" and "LIQUOR" both give StrongAlcohol, while "COCKTAIL_LIQUOR" matches only its own
 * check and never the shorter one.
 */
#region Imports

using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.Data.DataTransferObjects;

#endregion

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity
{
    internal static class AlcoholMarkingProductExtensions
    {
        #region Public methods

        public static AlcoholProductType GetAlcoholProductType(this AlcoholMarkingProduct product)
        {
            // Checks run in this order and the first match wins. Because every comparison is
            // whole-string, the order of the checks does not change the result.
            if (string.Equals(product.ProductType, "DRAUGHT_BEER",
                StringComparison.OrdinalIgnoreCase))
                return AlcoholProductType.DraughtBeer;

            if (string.Equals(product.ProductType, "LIQUOR",
                StringComparison.OrdinalIgnoreCase))
                return AlcoholProductType.StrongAlcohol;

            if (string.Equals(product.ProductType, "COCKTAIL_LIQUOR",
                StringComparison.OrdinalIgnoreCase))
                return AlcoholProductType.CocktailLiquor;

            if (string.Equals(product.ProductType,
                "COCKTAIL_DRAUGHT_BEER",
                StringComparison.OrdinalIgnoreCase))
                return AlcoholProductType.CocktailBeer;

            if (string.Equals(product.ProductType, "PACKED_BEER",
                StringComparison.OrdinalIgnoreCase))
                return AlcoholProductType.PackedBeer;

            if (string.Equals(product.ProductType,
                "COCKTAIL_PACKED_BEER",
                StringComparison.OrdinalIgnoreCase))
                return AlcoholProductType.CocktailPackedBeer;

            if (string.Equals(product.ProductType, "RETAIL_LIQUOR",
                StringComparison.OrdinalIgnoreCase))
                return AlcoholProductType.RetailLiquorProductType;

            // Any value not listed, including a null ProductType, ends here instead of getting a
            // default type.
            throw new ArgumentOutOfRangeException($"Unknown product type \"{product.ProductType}\"");
        }

        #endregion
    }
}
