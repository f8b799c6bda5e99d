namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums
{
    /// <summary>
    /// Members have implicit positional values, so reordering them changes their numbers.
    /// </summary>
    public enum AlcoholProductType
    {
        DraughtBeer,
        Liquor,
        CocktailLiquor,
        CocktailDraughtBeer,
        PackedBeer,
        CocktailPackedBeer,
        RetailLiquor
    }
}
