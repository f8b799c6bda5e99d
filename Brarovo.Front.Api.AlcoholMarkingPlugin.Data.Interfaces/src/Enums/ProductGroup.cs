namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums
{
    /// <summary>
    /// Группы товара, отличные от алкоголя.
    /// </summary>
    public enum ProductGroup
    {
        /// <summary>
        /// Группа молочной продукции.
        /// </summary>
        Milk = 8,

        /// <summary>
        /// Группа упакованных вод.
        /// </summary>
        Water = 13,

        /// <summary>
        /// Группа пива и пивных напитков.
        /// </summary>
        Beer = 15,

        /// <summary>
        /// Группа безалкогольного пива.
        /// </summary>
        NonAlcoholicBeer = 22,

        /// <summary>
        /// Группа соковой продукции.
        /// </summary>
        SoftDrinks = 23,

        /// <summary>
        /// Groups the withdrawal screen offers.
        /// </summary>
        Parfum = 24,
        Clothes = 25,
        Wheelchairs = 26,
        Tyres = 27,

        /// <summary>
        /// The group the withdrawal screen hides for the Furs reason.
        /// </summary>
        ShoesAndSlippers = 28
    }
}
