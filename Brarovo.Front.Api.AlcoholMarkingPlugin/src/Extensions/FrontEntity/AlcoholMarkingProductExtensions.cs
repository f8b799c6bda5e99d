/*
 * Maps the text ProductType of an alcohol marking product onto the AlcoholProductType enum. It
 * compares the text against seven fixed codes, ignoring case, and throws for anything else.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.Data.DataTransferObjects;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity
{
    public static class AlcoholMarkingProductExtensions
    {
        public static AlcoholProductType GetAlcoholProductType(this AlcoholMarkingProduct product)
        {
            // The checks run in order and the first match wins. Each code is compared whole with
            // OrdinalIgnoreCase, so "draught_beer" gives DraughtBeer, while
            // "COCKTAIL_DRAUGHT_BEER" fails this test and reaches its own branch below.
            if (string.Equals(product.ProductType, "DRAUGHT_BEER", StringComparison.OrdinalIgnoreCase))
            {
                return AlcoholProductType.DraughtBeer;
            }

            if (string.Equals(product.ProductType, "LIQUOR", StringComparison.OrdinalIgnoreCase))
            {
                return AlcoholProductType.Liquor;
            }

            if (string.Equals(product.ProductType, "COCKTAIL_LIQUOR", StringComparison.OrdinalIgnoreCase))
            {
                return AlcoholProductType.CocktailLiquor;
            }

            if (string.Equals(product.ProductType, "COCKTAIL_DRAUGHT_BEER", StringComparison.OrdinalIgnoreCase))
            {
                return AlcoholProductType.CocktailDraughtBeer;
            }

            if (string.Equals(product.ProductType, "PACKED_BEER", StringComparison.OrdinalIgnoreCase))
            {
                return AlcoholProductType.PackedBeer;
            }

            if (string.Equals(product.ProductType, "COCKTAIL_PACKED_BEER", StringComparison.OrdinalIgnoreCase))
            {
                return AlcoholProductType.CocktailPackedBeer;
            }

            if (string.Equals(product.ProductType, "RETAIL_LIQUOR", StringComparison.OrdinalIgnoreCase))
            {
                return AlcoholProductType.RetailLiquor;
            }

            // A null or unlisted ProductType ends here, because string.Equals with a null argument
            // is false. Callers must therefore expect ArgumentOutOfRangeException for any code
            // outside the seven above.
            throw new ArgumentOutOfRangeException($@"Unknown product type ""{product.ProductType}""");
        }
    }
}
