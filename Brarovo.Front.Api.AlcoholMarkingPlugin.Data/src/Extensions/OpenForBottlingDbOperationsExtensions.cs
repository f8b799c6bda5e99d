/*
 * Adds two queries to IOpenForBottlingDbOperations. GetCocktailDishesInUse returns the cocktail
 * liquor rows, but only when the config turns on cocktails by tech card.
 * GetProductsDisabledEntirely checks each requested product against the strong alcohol rows and
 * those cocktail rows, and returns the disabled ones with their names. A null result from either
 * operations call becomes an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions
{
    /// <summary>
    /// Вспомогательные методы для работы с данными о менюайтемах в разрезе
    /// функционала по работе с объектом "Открыто для розлива".
    /// </summary>
    public static class OpenForBottlingDbOperationsExtensions
    {
        public static List<IMenuItemProductInfoEntityItem> GetCocktailDishesInUse(this IOpenForBottlingDbOperations operations, Config config)
        {
            // With the cocktail option off, callers get no cocktail rows at all.
            if (!config.IsCocktailsByTechCard)
                return new List<IMenuItemProductInfoEntityItem>();

            return operations.GetCocktailLiquorMenuItemProductInfos()?.ToList() ?? new List<IMenuItemProductInfoEntityItem>();
        }

        public static List<(Guid id, string name)> GetProductsDisabledEntirely(this IOpenForBottlingDbOperations operations, Config config, IEnumerable<Guid> productIds)
        {
            var rows = operations.GetStrongAlcoholMenuItemProductInfos() ?? new List<IMenuItemProductInfoEntityItem>();
            // The same config check applies here, so cocktail rows count only when the option is
            // on.
            var cocktails = GetCocktailDishesInUse(operations, config);
            // Distinct reports a product once even if its id is passed in several times. Its name
            // is taken from the first product row with that raw product id.
            return productIds
                .Distinct()
                .Where(id => rows.IsProductDisabledInPlugin(id, cocktails))
                .Select(id => (id, rows.First(x => x.IsProductRow() && x.RawProductId == id).RawProductName))
                .ToList();
        }
    }
}
