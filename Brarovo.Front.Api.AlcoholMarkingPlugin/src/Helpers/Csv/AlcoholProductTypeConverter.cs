using DbAlcoholProductType = Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums.AlcoholProductType;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers.Csv
{
    /// <summary>
    /// Тип алкогольного продукта
    /// </summary>
    internal enum AlcoholProductType
    {
        /// <summary>
        /// Пиво\сидр
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("BEER")]
        Beer,

        /// <summary>
        /// Другой алкоголь
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("LIQUOR")]
        Liquor
    }

    /// <summary>
    /// Maps the enum read from the CSV onto the stored product type.
    /// </summary>
    internal static class AlcoholProductTypeConverterToDb
    {
        /// <summary>
        /// Преобразовать csv тип алкоголя к типу из бд
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DbAlcoholProductType ToDb(this AlcoholProductType value)
        {
            switch (value)
            {
                case AlcoholProductType.Beer:
                    return DbAlcoholProductType.Beer;
                case AlcoholProductType.Liquor:
                    return DbAlcoholProductType.Liquor;
                // Any value outside the two named members maps to Beer instead of throwing, so an
                // undefined cast value is stored silently as Beer.
                default:
                    return DbAlcoholProductType.Beer;
            }
        }
    }
}
