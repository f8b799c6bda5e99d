/*
 * Maps order items and products to alcohol nomenclature entries (strong alcohol, cocktail liquor,
 * draught beer, packed beer), resolves GTINs from marking codes, and builds return sale data for
 * partial returns. Most lookups either forward to OrderValidation, UserInputHelper or product
 * extension methods, or pick entries from the given collections with LINQ. For a partial return,
 * BuildPartialReturnOrderSaleData collects exact millilitres per product and menu item key.
 * AddPartialReturnByKeys then distributes them through StrongAlcoholVolumeDistribution, checks
 * them against the written-off volumes in the order's sale data, and hands each key to
 * SetReturnOrderSaleData. Dispose releases the subscriptions the tracker holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public partial class OrdersTracker : IDisposable
    {
        /// <summary>
        /// Returns a GTIN in three tiers: the normalized form when the code is valid, the
        /// normalized form with a warning when the code fails validation but still normalizes, and
        /// null with a warning otherwise. Null or empty input returns null without logging.
        /// </summary>
        internal string TryResolveOfficeGtin(string rawGtin, string productName)
        {
            if (string.IsNullOrEmpty(rawGtin))
                return null;

            // Validate and normalize
            if (deps.BarcodeHelper.Value.IsGtinValid(rawGtin)
                && deps.BarcodeHelper.Value.TryGetNormalizedGtin(rawGtin, out var gtin))
            {
                // Valid GTIN
                return gtin;
            }

            // Reached when either check above fails. Normalization is tried again on its own, so
            // an invalid code that still normalizes is returned rather than dropped.
            if (deps.BarcodeHelper.Value.TryGetNormalizedGtin(rawGtin, out var normalizedGtin))
            {
                // Invalid GTIN
                deps.Log.Value.Warn($"Invalid GTIN for product [{productName}]: [{rawGtin}]. Normalized to [{normalizedGtin}].");
                return normalizedGtin;
            }

            deps.Log.Value.Warn($"Invalid GTIN for product [{productName}]: [{rawGtin}]. Normalization failed.");
            return null;
        }

        /// <summary>
        /// Flattens the code units in order and returns the first code flagged
        /// RequestedFromOperator and not flagged Cleanup. Returns null when Codes is null or no
        /// code matches.
        /// </summary>
        internal string GetGtin(IOrderProductItem productItem)
        {
            var codes = productItem.Codes;

            return codes?
                .SelectMany(unit => unit)
                .Where(code =>
                    code.Flags.HasFlag(IdentifierCodeFlags.RequestedFromOperator) &&
                    !code.Flags.HasFlag(IdentifierCodeFlags.Cleanup))
                .Select(code => code.Code.Value)
                .FirstOrDefault();
        }

        /// <summary>
        /// Uses the same filter as the product overload, so products and modifiers resolve GTINs by
        /// the same rule.
        /// </summary>
        internal string GetGtin(IOrderModifierItem modifierItem)
        {
            var codes = modifierItem.Codes;

            return codes?
                .SelectMany(unit => unit)
                .Where(code =>
                    code.Flags.HasFlag(IdentifierCodeFlags.RequestedFromOperator) &&
                    !code.Flags.HasFlag(IdentifierCodeFlags.Cleanup))
                .Select(code => code.Code.Value)
                .FirstOrDefault();
        }

        /// <summary>
        /// Forwards to UserInputHelper, so call sites stay on the tracker. InputAmount below works
        /// the same way.
        /// </summary>
        internal ITapKegEntityItem InputTap(
            IViewManager vm,
            IList<ITapKegEntityItem> taps,
            string orderProductItemName,
            decimal orderProductItemAmount)
        {
            return UserInputHelper.InputTap(vm, taps, orderProductItemName, orderProductItemAmount);
        }

        internal IAmountEntityItem InputAmount(
            IViewManager vm,
            IReadOnlyCollection<IAmountEntityItem> amounts,
            string orderProductItemName,
            decimal orderProductItemAmount)
        {
            return UserInputHelper.InputAmount(vm, amounts, orderProductItemName, orderProductItemAmount);
        }

        /// <summary>
        /// Passes the plugin operations to the validation. The strong-alcohol variant below takes
        /// only the order.
        /// </summary>
        internal bool CanUpdateOrder(IOrder order)
        {
            return OrderValidation.CanUpdateOrder(order, deps.PluginOperations.Value);
        }

        internal bool CanUpdateOrderStrongAlcohol(IOrder order)
        {
            return OrderValidation.CanUpdateOrderStrongAlcohol(order);
        }

        /// <summary>
        /// Decides draught beer from the product id against the taps and keg products. The next
        /// overload matches an order item against menu item entries instead.
        /// </summary>
        internal bool IsNomenclatureDraughtBeer(
            Guid productId,
            IReadOnlyCollection<ITapKegEntityItem> taps,
            IReadOnlyCollection<IKegAlcoholProductEntityItem> beerKegAlcoholProducts)
        {
            return OrderValidation.IsNomenclatureDraughtBeer(productId, taps, beerKegAlcoholProducts);
        }

        internal bool IsNomenclatureDraughtBeer(
            IOrderProductItem orderProductItem,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> beerKegAlcoholProducts)
        {
            return OrderValidation.IsNomenclatureDraughtBeer(orderProductItem, beerKegAlcoholProducts);
        }

        internal IMenuItemProductInfoEntityItem GetNomenclatureStrongAlcoholOrDefault(
            IOrderProductItem orderProductItem,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> menuItemProducts)
        {
            return OrderValidation.GetNomenclatureStrongAlcoholOrDefault(orderProductItem, menuItemProducts);
        }

        internal IMenuItemProductInfoEntityItem GetNomenclatureStrongAlcoholOrDefault(
            IProduct product,
            Guid? sizeId,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> menuItemProducts)
        {
            return OrderValidation.GetNomenclatureStrongAlcoholOrDefault(product, sizeId, menuItemProducts);
        }

        /// <summary>
        /// Returns the first entry that the IsPackedBeer extension accepts for this product and
        /// size, or null if none does.
        /// </summary>
        internal IMenuItemProductInfoEntityItem GetNomenclaturePackedBeerOrDefault(
            IProduct product,
            Guid? orderItemSize,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> packedBeerAlcoholProducts)
        {
            return packedBeerAlcoholProducts
                .FirstOrDefault(mip => product.IsPackedBeer(orderItemSize, mip));
        }

        /// <summary>
        /// Returns every match rather than the first, since a cocktail's tech card can hold several
        /// liquor entries.
        /// </summary>
        internal List<IMenuItemProductInfoEntityItem> GetNomenclaturesCocktailLiquor(
            IProduct product,
            Guid? sizeId,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> menuItemProducts)
        {
            return menuItemProducts
                .Where(x => product.IsCocktailLiquor(sizeId, x))
                .ToList();
        }

        /// <summary>
        /// Narrows the cocktail match with rawProductId and returns the first hit or null.
        /// </summary>
        internal IMenuItemProductInfoEntityItem GetNomenclatureCocktailLiquorOrDefault(
            IOrderProductItem orderProductItem,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> menuItemProducts,
            Guid rawProductId)
        {
            return menuItemProducts
                .FirstOrDefault(x => orderProductItem.IsCocktailLiquor(x, rawProductId));
        }

        internal List<IMenuItemProductInfoEntityItem> GetNomenclaturesCocktailLiquor(
            IOrderProductItem orderProductItem,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> menuItemProducts)
        {
            return menuItemProducts
                .Where(x => orderProductItem.IsCocktailLiquor(x))
                .ToList();
        }

        /// <summary>
        /// True exactly when the strong-alcohol lookup finds an entry.
        /// </summary>
        internal bool IsNomenclatureStrongAlcohol(
            IOrderProductItem orderProductItem,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> menuItemProducts)
        {
            return GetNomenclatureStrongAlcoholOrDefault(orderProductItem, menuItemProducts) != null;
        }

        internal bool IsNomenclatureCocktailLiquor(
            IOrderProductItem orderProductItem,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> menuItemProducts)
        {
            // Builds the full list of matches and then checks whether it holds any entry.
            return GetNomenclaturesCocktailLiquor(orderProductItem, menuItemProducts).Any();
        }

        /// <summary>
        /// Matches through the IsDraughtBeer extension on menu item entries. The overload below
        /// matches keg entries by product id only.
        /// </summary>
        internal IMenuItemProductInfoEntityItem GetNomenclatureDraughtBeerOrDefault(
            IOrderProductItem orderProductItem,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> beerKegAlcoholProducts)
        {
            return beerKegAlcoholProducts.FirstOrDefault(mip => orderProductItem.IsDraughtBeer(mip));
        }

        /// <summary>
        /// Without TTK loading, a product is draught beer by its own keg product entry, as in
        /// IsNomenclatureDraughtBeer.
        /// </summary>
        internal IKegAlcoholProductEntityItem GetNomenclatureDraughtBeerOrDefault(
            IOrderProductItem orderProductItem,
            IReadOnlyCollection<IKegAlcoholProductEntityItem> beerKegAlcoholProducts)
        {
            return beerKegAlcoholProducts.FirstOrDefault(p => p.ProductId == orderProductItem.Product.Id);
        }

        /// <summary>
        /// Finds the tap by the item's product id and returns the first match, or null when no tap
        /// pours this product.
        /// </summary>
        internal ITapKegEntityItem GetTapKegOrDefault(
            IOrderProductItem orderProductItem,
            IReadOnlyCollection<ITapKegEntityItem> taps)
        {
            return taps.FirstOrDefault(t => t.ProductId == orderProductItem.Product.Id);
        }

        /// <summary>
        /// For each returned product, a strong-alcohol entry takes precedence. Cocktail liquors are
        /// gathered only when no strong-alcohol entry matches and isCocktailsByTechCard is set.
        /// Both groups are then distributed and appended to one result list.
        /// </summary>
        internal List<IOrderSaleDataEntityItem> BuildPartialReturnOrderSaleData(
            IEnumerable<(IProduct Product, Guid? SizeId, decimal Amount)> orderProductsToReturn,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> menuItems,
            List<IOrderSaleDataEntityItem> orderSaleData,
            bool isCocktailsByTechCard)
        {
            var returnOrderSaleData = new List<IOrderSaleDataEntityItem>();

            // Per nomenclature: strong-alcohol/cocktail-liquor amounts are returned as their own write-off in physical millilitres
            var exactMl = new List<(Guid ProductId, Guid MenuItemId, decimal Ml)>();
            // Cocktail amounts are kept apart because they are checked against CocktailsVolume,
            // while strong alcohol is checked against ClosedVolume.
            var cocktailsExactMl = new List<(Guid ProductId, Guid MenuItemId, decimal Ml)>();
            // Shared by both passes. A later item with the same key overwrites the name and IsUse
            // stored earlier.
            var names = new Dictionary<(Guid ProductId, Guid MenuItemId), (string Name, bool IsUse)>();

            foreach (var (product, sizeId, amount) in orderProductsToReturn)
            {
                var strongAlcohol = GetReturnNomenclatureOrDefault(
                    product,
                    sizeId,
                    menuItems,
                    AlcoholProductType.StrongAlcohol);

                if (strongAlcohol != null)
                {
                    exactMl.Add((
                        strongAlcohol.RawProductId,
                        strongAlcohol.MenuItemId,
                        amount.ToExactMl(strongAlcohol.Volume)));
                    names[(strongAlcohol.RawProductId, strongAlcohol.MenuItemId)] =
                        (strongAlcohol.RawProductName, strongAlcohol.IsUse);

                    // Skipping here means an item that matched strong alcohol never adds cocktail
                    // liquor amounts as well.
                    continue;
                }

                if (!isCocktailsByTechCard)
                    continue;

                // One returned product can add several cocktail entries, one for each matching
                // liquor entry.
                var cocktailsNomenclatures = GetReturnNomenclatures(
                    product,
                    sizeId,
                    menuItems,
                    AlcoholProductType.CocktailLiquor);

                foreach (var nomenclature in cocktailsNomenclatures)
                {
                    cocktailsExactMl.Add((
                        nomenclature.RawProductId,
                        nomenclature.MenuItemId,
                        amount.ToExactMl(nomenclature.Volume)));
                    names[(nomenclature.RawProductId, nomenclature.MenuItemId)] =
                        (nomenclature.RawProductName, nomenclature.IsUse);
                }
            }

            // The strong-alcohol pass runs first, so its rows come before cocktail rows in the
            // returned list.
            AddPartialReturnByKeys(exactMl, names, orderSaleData, returnOrderSaleData, isCocktails: false);
            AddPartialReturnByKeys(cocktailsExactMl, names, orderSaleData, returnOrderSaleData, isCocktails: true);

            return returnOrderSaleData;
        }

        /// <summary>
        /// Distributes the returned millilitres per product nomenclature and adds the return data for them.
        /// Nomenclatures with no write-off in OrderSaleData are skipped as a whole.
        /// </summary>
        private void AddPartialReturnByKeys(
            List<(Guid ProductId, Guid MenuItemId, decimal Ml)> exactMl,
            Dictionary<(Guid ProductId, Guid MenuItemId), (string Name, bool IsUse)> names,
            List<IOrderSaleDataEntityItem> orderSaleData,
            List<IOrderSaleDataEntityItem> returnOrderSaleData,
            bool isCocktails)
        {
            // The distribution is keyed by product and menu item. A key missing from it, or with
            // zero or negative millilitres, is skipped below.
            var distribution = StrongAlcoholVolumeDistribution.DistributeMl(exactMl);

            // Distinct handles a key that appears in several entries only once, using the single
            // value the distribution holds for it.
            foreach (var (productId, menuItemId) in exactMl.Select(x => (x.ProductId, x.MenuItemId)).Distinct())
            {
                if (!distribution.TryGetValue((productId, menuItemId), out var returnedMl) || returnedMl <= 0)
                    continue;

                // Every key in exactMl has a name entry, because the builder fills both together.
                var (name, isUse) = names[(productId, menuItemId)];

                // Sums the written-off volume over all sale rows for the key. Cocktails use
                // CocktailsVolume, strong alcohol uses ClosedVolume.
                var writtenOff = orderSaleData
                    .Where(x => x.ProductId == productId && x.MenuItemId == menuItemId)
                    .Sum(x => isCocktails ? x.CocktailsVolume : x.ClosedVolume);

                // With nothing written off there is nothing to give back, so the whole key is
                // logged and skipped.
                if (writtenOff <= 0)
                {
                    deps.Log.Value.Info(
                        $"Partial return: '{name}' ({productId}/{menuItemId}, IsUse = {isUse}) has no write-off in OrderSaleData — skipped.");

                    continue;
                }

                // The log shows the capped amount. For example, with 150 ml returned and 100 ml
                // written off, it reports 100 of 150 ml.
                deps.Log.Value.Info(
                    $"Partial return: '{name}' ({productId}/{menuItemId}, IsUse = {isUse}) is returned by OrderSaleData: {Math.Min(returnedMl, writtenOff)} of {returnedMl} ml, {writtenOff} ml written off.");

                // Passes the full returnedMl rather than the logged minimum, and lets
                // SetReturnOrderSaleData append to the shared result list.
                SetReturnOrderSaleData(
                    productId,
                    returnedMl,
                    orderSaleData,
                    ref returnOrderSaleData,
                    isCocktails,
                    menuItemId);
            }
        }

        /// <summary>
        /// Keeps entries of the requested alcohol type whose menu item and size match the product
        /// through IsMenuItemProductInfo.
        /// </summary>
        internal static List<IMenuItemProductInfoEntityItem> GetReturnNomenclatures(
            IProduct product,
            Guid? sizeId,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> menuItemProducts,
            AlcoholProductType alcoholProductType)
        {
            return menuItemProducts
                .Where(x =>
                    x.AlcoholProductType == alcoholProductType &&
                    product.IsMenuItemProductInfo(sizeId, x.MenuItemId, x.SizeId))
                .ToList();
        }

        /// <summary>
        /// Returns the first matching entry, or null when the list is empty.
        /// </summary>
        internal static IMenuItemProductInfoEntityItem GetReturnNomenclatureOrDefault(
            IProduct product,
            Guid? sizeId,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> menuItemProducts,
            AlcoholProductType alcoholProductType)
        {
            return GetReturnNomenclatures(
                product,
                sizeId,
                menuItemProducts,
                alcoholProductType)
                .FirstOrDefault();
        }

        /// <summary>
        /// Releases the subscriptions held by the tracker.
        /// </summary>
        public void Dispose()
        {
            this.subscriptions.Dispose();
        }
    }
}
