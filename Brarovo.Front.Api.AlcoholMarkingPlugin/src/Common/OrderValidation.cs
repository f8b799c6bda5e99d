using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    internal static class OrderValidation
    {
        /// <summary>
        /// Strong alcohol may change only while the order is New or Bill, and only for orders with
        /// no order type or with courier delivery.
        /// </summary>
        internal static bool CanUpdateOrderStrongAlcohol(IOrder order)
        {
            return (order.Status == OrderStatus.New || order.Status == OrderStatus.Bill) &&
                   (order.OrderType == null || order.OrderType.OrderServiceType == OrderServiceTypes.DeliveryByCourier);
        }

        /// <summary>
        /// A product counts as draught beer if any tap or any beer keg product refers to it. Empty
        /// collections give false.
        /// </summary>
        internal static bool IsNomenclatureDraughtBeer(
            Guid productId,
            IReadOnlyCollection<ITapKegEntityItem> taps,
            IReadOnlyCollection<IKegAlcoholProductEntityItem> beerKegAlcoholProducts)
        {
            return taps.Any(t => t.ProductId == productId) ||
                   beerKegAlcoholProducts.Any(p => p.ProductId == productId);
        }

        /// <summary>
        /// Returns the first menu item product info for which the product and size qualify as
        /// strong alcohol, or null.
        /// </summary>
        internal static IMenuItemProductInfoEntityItem GetNomenclatureStrongAlcoholOrDefault(
            IProduct product,
            Guid? sizeId,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> menuItemProducts)
        {
            return menuItemProducts.FirstOrDefault(mip => product.IsStrongAlcohol(sizeId, mip));
        }
            /// <summary>
        /// An order can be updated while it is New or Bill and still among the host's active
        /// orders.
        /// </summary>
        internal static bool CanUpdateOrder(IOrder order, IPluginOperations pluginOperations)
        {
            return (order.Status == OrderStatus.New || order.Status == OrderStatus.Bill) &&
                   pluginOperations.TryGetOrderById(order.Id) != null;
        }

        /// <summary>
        /// The order line is draught beer when one of the keg menu item product infos matches its
        /// product and size.
        /// </summary>
        internal static bool IsNomenclatureDraughtBeer(
            IOrderProductItem orderProductItem,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> beerKegAlcoholProducts)
        {
            return beerKegAlcoholProducts.Any(mip => orderProductItem.IsDraughtBeer(mip));
        }

        internal static IMenuItemProductInfoEntityItem GetNomenclatureStrongAlcoholOrDefault(
            IOrderProductItem orderProductItem,
            IReadOnlyCollection<IMenuItemProductInfoEntityItem> menuItemProducts)
        {
            return menuItemProducts.FirstOrDefault(mip => orderProductItem.IsStrongAlcohol(mip));
        }

        /// <summary>
        /// A deleted line whose removal type writes the goods off still used up its volume.
        /// </summary>
        internal static bool IsDeletedWithWriteOff(IOrderProductItem orderProductItem)
        {
            var removalType = orderProductItem.DeletionMethod?.RemovalType;
            return orderProductItem.Deleted && removalType != null && removalType.WriteoffType != WriteoffType.None;
        }
    }
}
