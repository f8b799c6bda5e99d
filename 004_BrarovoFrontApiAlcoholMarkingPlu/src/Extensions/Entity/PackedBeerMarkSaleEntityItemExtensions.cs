using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PackedBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PackedBeer;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity
{
    /// <summary>
    /// Расширения для <see cref="IPackedBeerMarkSaleEntityItem"/>.
    /// </summary>
    internal static class PackedBeerMarkSaleEntityItemExtensions
    {
        /// <summary>
        /// Возвращает <see cref="IPackedBeerMarkSaleViewModel"/> на основе <see cref="IPackedBeerMarkSaleEntityItem"/>.
        /// </summary>
        /// <param name="entity">Объект <see cref="IPackedBeerMarkSaleEntityItem"/>, на основе которого будет возвращён <see cref="IPackedBeerMarkSaleViewModel"/>.</param>
        public static IPackedBeerMarkSaleViewModel ToViewModel(this IPackedBeerMarkSaleEntityItem entity)
        {
            // Throws for a null entity before any lookup runs.
            if (entity == null)
                throw new ArgumentNullException("entity");

            // If no product with this id is found, the name falls back to the localized "dish not
            // found" text, so ProductName is never null because of a missing product.
            return new PackedBeerMarkSaleViewModel
            {
                Id = entity.Id,
                ProductName = PluginContext.Operations.TryGetProductById(entity.ProductId)?.Name ?? UIResources.DishNotFound,
                SaleDateTime = entity.SaleDateTime,
                CafeSessionNumber = entity.CafeSessionNumber,
                EgaisSendStateName = entity.EgaisSendState.GetUserString(true),
                EgaisSendState = entity.EgaisSendState
            };
        }
    }
}
