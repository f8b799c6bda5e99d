/*
 * Product helpers: a test for whether a product's measuring unit name equals "л" (ignoring case),
 * and a mapping of a product to a selection view model.
 */
#region Imports

using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.ProductsSelection;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;

#endregion

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity
{
    internal static class ProductExtensions
    {
        #region Public methods

        public static bool IsNomenclatureNeedBeerMarking(this IProduct product)
        {
            // A product with no measuring unit has a null name here and returns false.
            return string.Equals(product.MeasuringUnit?.Name, "л", StringComparison.OrdinalIgnoreCase);
        }

        public static IProductViewModel ToViewModel(this IProduct entity, bool isSelected)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));

            // ExpirationTime is converted to whole hours, and no expiration gives null.
            // Convert.ToInt64 rounds half to even, so 90 minutes (1.5 h) gives 2 and 150 minutes
            // (2.5 h) also gives 2.
            return new ProductViewModel
            {
                ProductId = entity.Id,
                ArtCode = entity.Number,
                ProductName = entity.Name,
                Expiration = entity.ExpirationTime.HasValue ? Convert.ToInt64(entity.ExpirationTime.Value.TotalHours) : (long?)null,
                IsAlcoholInUse = isSelected
            };
        }

        #endregion
    }
}
