using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.ProductsSelection;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity
{
    /// <summary>
    /// Расширения для <see cref="IMenuItemProductInfoEntityItem"/>.
    /// </summary>
    internal static class MenuItemProductInfoEntityItemExtensions
    {
        /// <summary>
        /// Префикс для комментария блюда для MenuItemProductInfo на русском языке.
        /// </summary>
        private const string MenuItemProductInfoDishCommentRu = "Блюдо: ";

        /// <summary>
        /// Префикс для комментария блюда для MenuItemProductInfo на английском языке.
        /// </summary>
        private const string MenuItemProductInfoDishCommentEn = "Dish: ";

        /// <summary>
        /// Возвращает <see cref="IMenuItemProductInfoViewModel"/> на основе <see cref="IMenuItemProductInfoEntityItem"/>.
        /// </summary>
        /// <param name="entity">Объект <see cref="IMenuItemProductInfoEntityItem"/>, на основе которого будет возвращён <see cref="IMenuItemProductInfoViewModel"/>.</param>
        public static IMenuItemProductInfoViewModel ToViewModel(this IMenuItemProductInfoEntityItem entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            // For dishes, both the Russian and the English dish prefixes are removed from the
            // stored comment, so Comment must not be null for dishes. Products get an empty
            // comment, and only products keep an expiration.
            return new MenuItemProductInfoViewModel
            {
                Id = entity.Id,
                ProductId = entity.RawProductId,
                ArtCode = entity.RawProductArt,
                ProductName = entity.RawProductName,
                Volume = entity.Volume,
                Comment = IsProduct(entity)
                    ? string.Empty
                    : entity.Comment.Replace(MenuItemProductInfoDishCommentRu, String.Empty)
                        .Replace(MenuItemProductInfoDishCommentEn, String.Empty),
                Expiration = IsProduct(entity) ? entity.Expiration : null,
                IsAlcoholInUse = entity.IsUse,
                IsProduct = IsProduct(entity)
            };
        }

        /// <summary>
        /// A record counts as a product when its menu item id equals the raw product id, meaning
        /// the menu item is the alcohol product itself.
        /// </summary>
        public static bool IsProduct(this IMenuItemProductInfoEntityItem entity)
        {
            return entity.MenuItemId == entity.RawProductId;
        }

        /// <summary>
        /// This is always the opposite of IsProduct: the menu item is a dish that contains the raw
        /// product.
        /// </summary>
        public static bool IsDish(this IMenuItemProductInfoEntityItem entity)
        {
            return entity.MenuItemId != entity.RawProductId;
        }
    }
}
