/*
 * Filters menu item product info rows to decide which products the plugin offers or treats as
 * disabled. A row whose MenuItemId equals RawProductId describes the product itself, and any other
 * row is a dish built on that RawProductId. The public methods drop null rows, and treat null
 * inputs as empty. They add the optional additionalDishes to the dish rows via
 * GetProductIdsWithDishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions
{
    public static class MenuItemProductInfoUsageExtensions
    {
        public static bool IsProductRow(this IMenuItemProductInfoEntityItem item)
            => item.MenuItemId == item.RawProductId;

        public static List<IMenuItemProductInfoEntityItem> WhereUsedInPlugin(
            this IEnumerable<IMenuItemProductInfoEntityItem> items)
            => items?.Where(x => x != null && x.IsUse).ToList()
               ?? new List<IMenuItemProductInfoEntityItem>();

        public static List<IMenuItemProductInfoEntityItem> WhereProductAvailableInPlugin(
            this IEnumerable<IMenuItemProductInfoEntityItem> rows,
            bool isShowProductsWithoutDishes,
            IEnumerable<IMenuItemProductInfoEntityItem> additionalDishes = null,
            IEnumerable<Guid> productIdsSoldAsProduct = null)
        {
            var source = rows?.Where(x => x != null).ToList() ?? new List<IMenuItemProductInfoEntityItem>();

            var productIdsWithUsedDishes = GetProductIdsWithDishes(source, additionalDishes, true);
            var productIdsWithAnyDishes = GetProductIdsWithDishes(source, additionalDishes, false);
            var soldAsProduct = productIdsSoldAsProduct?.ToHashSet() ?? new HashSet<Guid>();

            // Example: product P whose own row has IsUse false is still kept if a used dish refers
            // to P. Product Q with IsUse true but no dishes is kept only when
            // isShowProductsWithoutDishes is set or Q is in productIdsSoldAsProduct.
            return source.Where(x =>
                    IsProductRow(x)
                    && (productIdsWithUsedDishes.Contains(x.RawProductId)
                        || x.IsUse && (isShowProductsWithoutDishes
                                       || productIdsWithAnyDishes.Contains(x.RawProductId)
                                       || soldAsProduct.Contains(x.RawProductId))))
                .ToList();
        }

        public static bool IsProductDisabledInPlugin(
            this IEnumerable<IMenuItemProductInfoEntityItem> rows,
            Guid productId,
            IEnumerable<IMenuItemProductInfoEntityItem> additionalDishes = null)
        {
            var source = rows?.Where(x => x != null).ToList() ?? new List<IMenuItemProductInfoEntityItem>();
            var productInfoRows = source.Where(x => IsProductRow(x) && x.RawProductId == productId).ToList();
            
            // A product counts as disabled only if it has product rows, none of them is used, and
            // no used dish refers to it. A product with no product row is never disabled.
            if (productInfoRows.Any() && productInfoRows.All(x => !x.IsUse))
            {
                return !GetProductIdsWithDishes(source, additionalDishes, true).Contains(productId);
            }
            
            return false;
        }

        private static HashSet<Guid> GetProductIdsWithDishes(
            IEnumerable<IMenuItemProductInfoEntityItem> rows,
            IEnumerable<IMenuItemProductInfoEntityItem> additionalDishes,
            bool isOnlyUsed)
        {
            // With isOnlyUsed false, dishes switched off still count.
            return rows.Concat(additionalDishes?.Where(x => x != null) ?? Enumerable.Empty<IMenuItemProductInfoEntityItem>())
                .Where(x => !IsProductRow(x) && (!isOnlyUsed || x.IsUse))
                .Select(x => x.RawProductId)
                .ToHashSet();
        }
    }
}
