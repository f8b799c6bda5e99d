/*
 * Maps four ProductGroup values to fixed lowercase string codes through an extension method,
 * called as productGroup.GetChestnyZnakString().
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums
{
    public static class ProductGroupExtension
    {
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
                // Any other value, such as a newly added member or a cast integer, throws
                // ArgumentOutOfRangeException carrying that value instead of returning a code.
                default: 
                    throw new System.ArgumentOutOfRangeException(nameof(productGroup), productGroup, null);
            }
        }
    }
}
