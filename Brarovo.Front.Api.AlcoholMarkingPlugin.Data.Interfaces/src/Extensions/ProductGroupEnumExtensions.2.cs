/*
 * Converts a product group into the lowercase group string used for Chestny Znak.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions
{
    public static class ProductGroupEnumExtensions
    {
        public static string GetChestnyZnakString(this Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums.ProductGroup productGroup)
        {
            // Only Beer, SoftDrinks, Water and Milk have a string. NonAlcoholicBeer (22), the
            // groups from Parfum (24) to ShoesAndSlippers (28) and any undefined number all throw
            // ArgumentOutOfRangeException.
            switch (productGroup) {
                case Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums.ProductGroup.Beer:
                    return "beer";
                case Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums.ProductGroup.SoftDrinks:
                    return "softdrinks";
                case Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums.ProductGroup.Water:
                    return "water";
                case Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums.ProductGroup.Milk:
                    return "milk";
                default:
                    throw new ArgumentOutOfRangeException(nameof(productGroup), productGroup, null);
            }
        }
    }
}
