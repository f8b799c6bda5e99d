/*
 * Reads and writes plugin JSON payloads stored as order external data, and matches order items or
 * products against menu item product info records. ReadOrderExternalData fetches the stored string
 * through Deps.PluginOperations unless the caller passes one, logs it, and deserializes it.
 * AddOrderExternalData serializes a value into an edit session. Both pick the storage key from the
 * payload type unless a key is given. Every type check joins the same product-and-size match with
 * a required AlcoholProductType and the record's IsUse flag.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.StrongAlcohol;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Editors;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity
{
    internal static class OrderExtensions
    {
        /// <summary>
        /// Shared static holder for the dependencies. It stays null until Deps is first read, and
        /// that read creates the default OrderExtensionsDependencies. Any value set here is used by
        /// all later calls in the application domain.
        /// </summary>
        private static IOrderExtensionsDependencies _deps;
        internal static IOrderExtensionsDependencies Deps
        {
            get { return _deps ?? (_deps = new OrderExtensionsDependencies()); }
            set { _deps = value; }
        }
        /// <summary>
        /// Same as assigning Deps. Passing null makes the next read create the default dependencies
        /// again.
        /// </summary>
        internal static void SetDeps(IOrderExtensionsDependencies deps)
        {
            Deps = deps;
        }

        public static T ReadOrderExternalData<T>(this IOrder order, string orderExternalDataString = null, string key = null)
            where T : class, new()
        {
            // A caller that already holds the string skips the lookup. An explicit key overrides
            // the key derived from T.
            if (orderExternalDataString is null)
            {
                orderExternalDataString = Deps.PluginOperations.Value.TryGetOrderExternalDataByKey(order, key ?? GetOrderExternalDataKey(typeof(T)));
            }
            // The raw string is logged whether it came from the caller or from the lookup.
            Deps.Log.Value.Info($"Retrieved external data by {typeof(T).Name}: {orderExternalDataString}");

            // Null, empty or whitespace data gives a new T with default values instead of an
            // error. A deserializer result of null throws NotSupportedException. For example, an
            // order with nothing stored under "StrongAlcohol" reads back as a new
            // OrderStrongAlcoholInfoJson().
            var result = (string.IsNullOrWhiteSpace(orderExternalDataString) ? new T() : JsonConverter.DeserializeFromString<T>(orderExternalDataString)) ?? throw new NotSupportedException("orderBeerExternalData is null");
            return result;
        }

        /// <summary>
        /// Uses the same key choice as ReadOrderExternalData. Data written here for a type is
        /// therefore found when it is read back with that type and no explicit key.
        /// </summary>
        public static void AddOrderExternalData<T>(this IOrder order, T orderBeerExternalData, IEditSession editSession, string key = null)
            where T : class, new()
        {
            editSession.AddOrderExternalData(key ?? GetOrderExternalDataKey(typeof(T)),
                new ExternalDataItem(JsonConverter.SerializeToString(orderBeerExternalData), false),
                order);
        }

        /// <summary>
        /// Maps payload types to storage keys. The two draught beer JSON types share
        /// "AlcoholMarkingPlugin", so they read and write the same stored entry.
        /// OrderStrongAlcoholInfoJson uses "StrongAlcohol". Any other type throws
        /// ArgumentException, so a new payload type needs either an explicit key from the caller or
        /// its own branch here.
        /// </summary>
        private static string GetOrderExternalDataKey(Type externalDataType)
        {
            const string draughtBeerKey = "AlcoholMarkingPlugin";
            const string strongKey = "StrongAlcohol";
            if (typeof(OrderBeerInfoJson) == externalDataType ||
                typeof(OrderBeerInfoJsonVersionWithLoadTTK) == externalDataType)
            {
                return draughtBeerKey;
            }

            if (typeof(OrderStrongAlcoholInfoJson) == externalDataType)
            {
                return strongKey;
            }

            throw new ArgumentException($"Parameter {externalDataType} is not expected!");
        }

        #region Дополнительные проверки типа продукта

        /// <summary>
        /// Each check in this region needs three things at once. The item's product and size must
        /// equal the record's MenuItemId and SizeId, the record must have the expected
        /// AlcoholProductType, and IsUse must be true. A record with IsUse false never matches.
        /// </summary>
        public static bool IsDraughtBeer(this IOrderProductItem product, IMenuItemProductInfoEntityItem menuItemProductInfo)
        {
            return product.IsMenuItemProductInfo(menuItemProductInfo.MenuItemId, menuItemProductInfo.SizeId) &&
                menuItemProductInfo.AlcoholProductType == AlcoholProductType.DraughtBeer &&
                menuItemProductInfo.IsUse;
        }

        public static bool IsStrongAlcohol(this IOrderProductItem product, IMenuItemProductInfoEntityItem menuItemProductInfo)
        {
            return product.IsMenuItemProductInfo(menuItemProductInfo.MenuItemId, menuItemProductInfo.SizeId) &&
                menuItemProductInfo.AlcoholProductType == AlcoholProductType.Liquor &&
                menuItemProductInfo.IsUse;
        }

        /// <summary>
        /// The IProduct overloads take the size as a separate argument, since a bare product
        /// carries no order size. That size is compared with the record's SizeId in the same way.
        /// </summary>
        public static bool IsStrongAlcohol(this IProduct product, Guid? sizeId, IMenuItemProductInfoEntityItem menuItemProductInfo)
        {
            return product.IsMenuItemProductInfo(sizeId, menuItemProductInfo.MenuItemId, menuItemProductInfo.SizeId) &&
                menuItemProductInfo.AlcoholProductType == AlcoholProductType.Liquor &&
                menuItemProductInfo.IsUse;
        }

        public static bool IsPackedBeer(this IOrderProductItem product, IMenuItemProductInfoEntityItem menuItemProductInfo)
        {
            return product.IsMenuItemProductInfo(menuItemProductInfo.MenuItemId, menuItemProductInfo.SizeId) &&
                menuItemProductInfo.AlcoholProductType == AlcoholProductType.PackedBeer &&
                menuItemProductInfo.IsUse;
        }

        public static bool IsPackedBeer(this IProduct product, Guid? orderItemSize, IMenuItemProductInfoEntityItem menuItemProductInfo)
        {
            return product.IsMenuItemProductInfo(orderItemSize, menuItemProductInfo.MenuItemId, menuItemProductInfo.SizeId) &&
                menuItemProductInfo.AlcoholProductType == AlcoholProductType.PackedBeer &&
                menuItemProductInfo.IsUse;
        }

        public static bool IsCocktailLiquor(this IOrderProductItem product, IMenuItemProductInfoEntityItem menuItemProductInfo)
        {
            return product.IsMenuItemProductInfo(menuItemProductInfo.MenuItemId, menuItemProductInfo.SizeId) &&
                menuItemProductInfo.AlcoholProductType == AlcoholProductType.CocktailLiquor &&
                menuItemProductInfo.IsUse;
        }

        public static bool IsCocktailLiquor(this IProduct product, Guid? sizeId, IMenuItemProductInfoEntityItem menuItemProductInfo)
        {
            return product.IsMenuItemProductInfo(sizeId, menuItemProductInfo.MenuItemId, menuItemProductInfo.SizeId) &&
                menuItemProductInfo.AlcoholProductType == AlcoholProductType.CocktailLiquor &&
                menuItemProductInfo.IsUse;
        }

        /// <summary>
        /// Adds the rule that the record's RawProductId must equal rawProductId, which narrows a
        /// cocktail match to one raw product.
        /// </summary>
        public static bool IsCocktailLiquor(this IOrderProductItem product, IMenuItemProductInfoEntityItem menuItemProductInfo, Guid rawProductId)
        {
            return product.IsCocktailLiquor(menuItemProductInfo) && menuItemProductInfo.RawProductId == rawProductId;
        }
        #endregion

        #region Проверка информации об элементе в заказе

        public static bool IsMenuItemProductInfo(this IOrderProductItem product, Guid productId, Guid? sizeId)
        {
            // Size ids are compared as nullable Guids. An item without a size gives null, which
            // matches only a record whose SizeId is null, and a sized item never matches a record
            // without a size.
            return product.Product.Id == productId && sizeId == product.Size?.Id;
        }

        public static bool IsMenuItemProductInfo(this IProduct product, Guid? orderItemSize, Guid productId, Guid? sizeId)
        {
            return product.Id == productId && sizeId == orderItemSize;
        }

        #endregion
    }
}
