namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums
{
    /// <summary>
    /// Members have implicit positional values, so reordering them changes their numbers. The
    /// names after RetailLiquor are other names the code uses for the same types.
    /// </summary>
    public enum AlcoholProductType
    {
        DraughtBeer,
        Liquor,
        CocktailLiquor,
        CocktailDraughtBeer,
        PackedBeer,
        CocktailPackedBeer,
        RetailLiquor,

        StrongAlcohol = Liquor,
        DraftBeer = DraughtBeer,
        Beer = DraughtBeer,
        Cocktail = CocktailLiquor,
        CocktailStrongAlcohol = CocktailLiquor
    }
}
