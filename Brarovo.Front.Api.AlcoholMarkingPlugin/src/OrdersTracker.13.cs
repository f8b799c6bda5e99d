/*
 * Matches an order's products against configured alcohol records to decide how each item is
 * classed: draught beer by tap or keg product id, and strong alcohol, packed beer or cocktail
 * liquor through product extension checks against menu-item product info. The lookups are
 * independent and only read the collections passed in. Disposal ends the tracker's shared
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Utils;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Types;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.StrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Extensions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    /// <inheritdoc />
    public partial class OrdersTracker : IDisposable
    {
        /// <summary>
        /// A product counts as draught beer if its id matches a tap's product or a beer keg
        /// product. Taps are checked first, and an empty pair of collections gives false.
        /// </summary>
        private bool IsNomenclatureDraughtBeer(Guid productId,
            IReadOnlyCollection<ITapKegEntityItem> taps,
            IReadOnlyCollection<IKegAlcoholProductEntityItem> beerKegAlcoholProducts) =>
            taps.Any(t => t.ProductId == productId) || beerKegAlcoholProducts.Any(p => p.ProductId == productId);

        /// <summary>
        /// Returns the first menu-item record that IsStrongAlcohol accepts for this product and
        /// size, or null if none does. When several records match, collection order decides which
        /// one is returned.
        /// </summary>
        private IMenuItemProductInfoEntityItem GetNomenclatureStrongAlcoholOrDefault(
            IProduct product,
            Guid? sizeId,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> menuItemProducts) =>
            menuItemProducts.FirstOrDefault(mip => product.IsStrongAlcohol(sizeId, mip));

        /// <summary>
        /// Works like the strong-alcohol lookup but tests IsPackedBeer with the order item's size,
        /// returning the first match or null.
        /// </summary>
        private IMenuItemProductInfoEntityItem GetNomenclaturePackedBeerOrDefault(
            IProduct product,
            Guid? orderItemSize,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> packedBeerAlcoholProducts) =>
            packedBeerAlcoholProducts.FirstOrDefault(mip => product.IsPackedBeer(orderItemSize, mip));

        /// <summary>
        /// Unlike the single-match lookups, this returns every matching record. With no match it
        /// gives an empty list, never null.
        /// </summary>
        private List<IMenuItemProductInfoEntityItem> GetNomenclaturesCocktailLiquor(IProduct product,
            Guid? sizeId,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> menuItemProducts) =>
            menuItemProducts
                .Where(x => product.IsCocktailLiquor(sizeId, x))
                .ToList();

        /// <summary>
        /// Tests from the order item's side, passing rawProductId so the check can use the
        /// underlying product; returns the first match or null.
        /// </summary>
        private IMenuItemProductInfoEntityItem GetNomenclatureCocktailLiquorOrDefault(
            IOrderProductItem orderProductItem,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> menuItemProducts,
            Guid rawProductId) =>
            menuItemProducts.FirstOrDefault(x => orderProductItem.IsCocktailLiquor(x, rawProductId));

        /// <inheritdoc />
        public void Dispose()
        {
            // Releases every subscription held in the shared field at once.
            subscriptions.Dispose();
        }
    }
}
