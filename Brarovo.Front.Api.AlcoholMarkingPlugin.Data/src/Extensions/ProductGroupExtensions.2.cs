using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions
{
    /// <summary>
    /// Дополнительные методы для типа <see cref="ProductGroup"/>
    /// </summary>
    public static class ProductGroupExtensions
    {
        /// <summary>
        /// Возвращает локализованное значение в зависимости от заданного параметра
        /// </summary>
        /// <param name="state">Параметр для определения локализованной строки</param>
        /// <returns>Локализованную строку в соответствии с заданным параметром</returns>
        public static string GetUserString(this ProductGroup state)
        {
            // Only these four groups have localized text; any other value, including an undefined
            // cast integer, throws.
            switch (state)
            {
                case ProductGroup.Milk: return UIResources.Milk;
                case ProductGroup.SoftDrinks: return UIResources.SoftDrinks;
                case ProductGroup.Beer: return UIResources.Beer;
                case ProductGroup.Water: return UIResources.Water;

                default:
                    // An added enum member must get a case here, or displaying it throws instead
                    // of showing text.
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}
