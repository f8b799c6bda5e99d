using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto
{
    /// <summary>
    /// Пользовательское представление рода товара, представленного перечислением <see cref="ProductGroup"/>.
    /// </summary>
    public class ProductGroupInfo
    {
        /// <summary>
        /// The display name is taken as given; the constructor does not check that it matches
        /// productGroup.
        /// </summary>
        public ProductGroupInfo(ProductGroup productGroup, string userName)
        {
            Value = productGroup;
            UserName = userName;
        }

        /// <summary>
        /// Значение рода товара
        /// </summary>
        public ProductGroup Value { get; }

        /// <summary>
        /// Родовое имя на рус. языке, которое выводится в пользовательском интерфейсе.
        /// </summary>
        public string UserName { get; }

        /// <summary>
        /// Возвращает коллекцию пользовательских представлений родов выводимых товаров на данный момент.
        /// </summary>
        public static IReadOnlyCollection<ProductGroupInfo> GetProductGroupInfos()
        {
            // Only these four groups are offered, in this order; other ProductGroup values are
            // left out. Each display name comes from GetUserString, so it always matches the
            // enum's own text.
            var result = new List<ProductGroupInfo>
            {
                new ProductGroupInfo(ProductGroup.Parfum, ProductGroup.Parfum.GetUserString()),
                new ProductGroupInfo(ProductGroup.Clothes, ProductGroup.Clothes.GetUserString()),
                new ProductGroupInfo(ProductGroup.Wheelchairs, ProductGroup.Wheelchairs.GetUserString()),
                new ProductGroupInfo(ProductGroup.Tyres, ProductGroup.Tyres.GetUserString())
            };

            // A new list is built on every call, so callers never share or alter a common
            // instance, and the result is typed read-only.
            return result;
        }
    }
}
