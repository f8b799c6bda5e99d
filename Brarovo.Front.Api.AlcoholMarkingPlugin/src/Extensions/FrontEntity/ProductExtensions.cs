/*
 * Decides from the measuring unit whether a product needs beer marking, and turns a product into
 * the view model used for product selection.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.ProductsSelection;
using Brarovo.Front.Api.Data.Assortment;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity
{
    public static class ProductExtensions
    {
        public static bool IsNomenclatureNeedBeerMarking(this IProduct product)
        {
            // Only the unit name "л" qualifies, compared ignoring case. A product with no
            // measuring unit gets false rather than an exception.
            return string.Equals(product.MeasuringUnit?.Name, "л", StringComparison.OrdinalIgnoreCase);
        }

        public static IProductViewModel ToViewModel(this IProduct entity, bool isSelected)
        {
            if (entity is null)
                throw new ArgumentNullException(nameof(entity));

            return new ProductViewModel {
                ProductId = entity.Id,
                ArtCode = entity.Number,
                ProductName = entity.Name,
                Expiration = entity.ExpirationTime == null ? (long?)null : Convert.ToInt64(entity.ExpirationTime.Value.TotalHours),
                IsAlcoholInUse = isSelected
            };
        }
    }
}
