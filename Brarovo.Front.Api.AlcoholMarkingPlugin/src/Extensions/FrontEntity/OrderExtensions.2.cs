/*
 * Helpers for orders. Two of them read and write plugin data stored as JSON in the order's
 * external data under a key. The rest decide whether an order line or a product matches a menu
 * item product info record of a given alcohol type. With no explicit key, the key is derived from
 * the JSON type, so ReadOrderExternalData and AddOrderExternalData with the same T meet at the
 * same entry. Every type check follows one pattern: the product id and size id must equal the
 * record's, its AlcoholProductType must be the wanted one, and IsUse must be true.
 */
#region Imports

using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers.Logger;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.StrongAlcohol;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Editors;
using Brarovo.Front.Api.Editors.Stubs;

#endregion

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity
{
    internal static class OrderExtensions
    {
        #region Public methods

        /// <summary>
        /// Passing orderExternalDataString skips the lookup and parses the given text instead.
        /// Otherwise the text is fetched from the order by key.
        /// </summary>
        public static T ReadOrderExternalData<T>(this IOrder order, string orderExternalDataString = null, string key = null) where T : class, new()
        {
            if (orderExternalDataString == null)
            {
                // With no key given, T must be one of the JSON types GetOrderExternalDataKey
                // recognises, or an ArgumentException is thrown before any lookup.
                orderExternalDataString = PluginContext.Operations.TryGetOrderExternalDataByKey(order, key ?? GetOrderExternalDataKey(typeof(T)));
            }

            // The raw text is logged on every read, including when it is empty.
            Log.Value.Info($@"Retrieved external data by {typeof(T).Name}: {orderExternalDataString}");

            // Blank or missing data yields a new T, so a first read on an order returns an empty
            // object rather than null.
            var orderBeerExternalData = string.IsNullOrWhiteSpace(orderExternalDataString)
                ? new T()
                : Core.Helpers.JsonConverter.DeserializeFromString<T>(orderExternalDataString);

            // A null result from the deserializer for non-blank text is turned into
            // NotSupportedException, so callers never receive null.
            return orderBeerExternalData ?? throw new NotSupportedException($"{nameof(orderBeerExternalData)} is null");
        }

        /// <summary>
        /// Serializes the object to JSON and stores it under the given key, or under the
        /// type-derived key. The write goes through the passed edit session, not directly onto the
        /// order.
        /// </summary>
        public static void AddOrderExternalData<T>(this IOrder order, T orderBeerExternalData, IEditSession editSession, string key = null)
            where T : class, new()
        {
            editSession.AddOrderExternalData(
                key ?? GetOrderExternalDataKey(typeof(T)),
                new ExternalDataItem(Core.Helpers.JsonConverter.SerializeToString(orderBeerExternalData), false),
                order);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Both beer JSON types map to the same key, so an order holds one beer entry whichever of
        /// the two versions wrote it. Strong alcohol uses a separate key. Any other type throws
        /// ArgumentException, which also surfaces from the read and write helpers when no key is
        /// passed.
        /// </summary>
        private static string GetOrderExternalDataKey(Type externalDataType)
        {
            string pluginKey = string.Empty;

            if (typeof(OrderBeerInfoJson) == externalDataType ||
                typeof(OrderBeerInfoJsonVersionWithLoadTTK) == externalDataType)
            {
                pluginKey = "AlcoholMarkingPlugin";
            }
            else if (typeof(OrderStrongAlcoholInfoJson) == externalDataType)
            {
                pluginKey = "StrongAlcohol";
            }
            else throw new ArgumentException($"Parameter {externalDataType} is not expected!");

            return pluginKey;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Является ли заказом позиция заказа разливного пива.
        /// </summary>
        public static bool IsDraughtBeer(this IOrderProductItem product, IMenuItemProductInfoEntityItem menuItemProductInfo)
        {
            // A record with IsUse false never matches, even when the ids and the type agree.
            return IsMenuItemProductInfo(product, menuItemProductInfo.MenuItemId, menuItemProductInfo.SizeId)
                   && menuItemProductInfo.AlcoholProductType == AlcoholProductType.DraughtBeer
                   && menuItemProductInfo.IsUse;
        }

        /// <summary>
        /// Является ли заказом позиция заказа крепкого алкоголя.
        /// </summary>
        public static bool IsStrongAlcohol(this IOrderProductItem product, IMenuItemProductInfoEntityItem menuItemProductInfo)
        {
            return IsMenuItemProductInfo(product, menuItemProductInfo.MenuItemId, menuItemProductInfo.SizeId)
                   && menuItemProductInfo.AlcoholProductType == AlcoholProductType.StrongAlcohol
                   && menuItemProductInfo.IsUse;
        }

        /// <summary>
        /// The IProduct overloads take the size separately because a bare product has no size of
        /// its own. A null size matches only a record whose SizeId is also null.
        /// </summary>
        public static bool IsStrongAlcohol(this IProduct product, Guid? sizeId, IMenuItemProductInfoEntityItem menuItemProductInfo)
        {
            return IsMenuItemProductInfo(product, sizeId, menuItemProductInfo.MenuItemId, menuItemProductInfo.SizeId)
                   && menuItemProductInfo.AlcoholProductType == AlcoholProductType.StrongAlcohol
                   && menuItemProductInfo.IsUse;
        }

        /// <summary>
        /// Является ли заказом упакованного пива.
        /// </summary>
        public static bool IsPackedBeer(this IOrderProductItem product, IMenuItemProductInfoEntityItem menuItemProductInfo)
        {
            return IsMenuItemProductInfo(product, menuItemProductInfo.MenuItemId, menuItemProductInfo.SizeId)
                   && menuItemProductInfo.AlcoholProductType == AlcoholProductType.PackedBeer
                   && menuItemProductInfo.IsUse;
        }

        /// <summary>
        /// orderItemSize plays the same role as sizeId in the other IProduct overloads.
        /// </summary>
        public static bool IsPackedBeer(this IProduct product, Guid? orderItemSize, IMenuItemProductInfoEntityItem menuItemProductInfo)
        {
            return IsMenuItemProductInfo(product, orderItemSize, menuItemProductInfo.MenuItemId, menuItemProductInfo.SizeId)
                   && menuItemProductInfo.AlcoholProductType == AlcoholProductType.PackedBeer
                   && menuItemProductInfo.IsUse;
        }

        /// <summary>
        /// Является ли заказом коктейлей с крепким алкоголем.
        /// </summary>
        public static bool IsCocktailLiquor(this IOrderProductItem product, IMenuItemProductInfoEntityItem menuItemProductInfo)
        {
            return IsMenuItemProductInfo(product, menuItemProductInfo.MenuItemId, menuItemProductInfo.SizeId)
                   && menuItemProductInfo.AlcoholProductType == AlcoholProductType.CocktailLiquor
                   && menuItemProductInfo.IsUse;
        }

        public static bool IsCocktailLiquor(this IProduct product, Guid? sizeId, IMenuItemProductInfoEntityItem menuItemProductInfo)
        {
            return IsMenuItemProductInfo(product, sizeId, menuItemProductInfo.MenuItemId, menuItemProductInfo.SizeId)
                   && menuItemProductInfo.AlcoholProductType == AlcoholProductType.CocktailLiquor
                   && menuItemProductInfo.IsUse;
        }

        /// <summary>
        /// Narrows the cocktail check to one record whose RawProductId equals rawProductId. Several
        /// records for the same menu item and size can then be told apart by their raw product.
        /// </summary>
        public static bool IsCocktailLiquor(this IOrderProductItem product, IMenuItemProductInfoEntityItem menuItemProductInfo, Guid rawProductId)
        {
            return product.IsCocktailLiquor(menuItemProductInfo) && menuItemProductInfo.RawProductId == rawProductId;
        }

        /// <summary>
        /// Size is compared with nullable equality. A line with no size (Size null) matches only a
        /// record with a null SizeId, and a sized line matches only a record with that same id.
        /// </summary>
        public static bool IsMenuItemProductInfo(this IOrderProductItem product, Guid productId, Guid? sizeId)
        {
            return product.Product.Id == productId
                && sizeId == product.Size?.Id;
        }

        /// <summary>
        /// Same match as the order-line overload, but the size comes from the caller instead of the
        /// line.
        /// </summary>
        public static bool IsMenuItemProductInfo(this IProduct product, Guid? orderItemSize, Guid productId, Guid? sizeId)
        {
            return product.Id == productId
                && sizeId == orderItemSize;
        }

        #endregion

        #region Constants

        /// <summary>
        /// The logger is resolved from the container on first use rather than when the class loads.
        /// The container must therefore be set up before the first read of external data.
        /// </summary>
        private static readonly Lazy<ILogAlcoholMarkingPlugin> Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

        #endregion
    }
}
