/*
 * Builds the view model shown for one packed beer mark sale from its stored entity and a product
 * name passed in by the caller. The EGAIS send state goes into the view model twice: once as the
 * raw value and once as the user-facing string from GetUserString(true).
 */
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
        public static IPackedBeerMarkSaleViewModel ToViewModel(this IPackedBeerMarkSaleEntityItem entity, string productName)
        {
            // Only the entity is checked here; a null productName is not rejected and is copied
            // into the view model as is.
            if (entity == null)
                throw new ArgumentNullException("entity");

            // Every field except the product name is copied straight from the entity.
            return new PackedBeerMarkSaleViewModel
            {
                Id = entity.Id,
                ProductName = productName,
                SaleDateTime = entity.SaleDateTime,
                CafeSessionNumber = entity.CafeSessionNumber,
                EgaisSendStateName = entity.EgaisSendState.GetUserString(true),
                EgaisSendState = entity.EgaisSendState
            };
        }
    }
}
