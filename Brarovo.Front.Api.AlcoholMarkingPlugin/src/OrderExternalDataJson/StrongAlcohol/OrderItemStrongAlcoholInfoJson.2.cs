/*
 * Describes one strong-alcohol order position: the order item, raw product, menu item and size,
 * the share sold, and the attached excise EAN volume data.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.StrongAlcohol
{
    internal class OrderItemStrongAlcoholInfoJson
    {
        public OrderItemStrongAlcoholInfoJson(Guid orderItemId, Guid rawProductId, Guid menuItemId, List<ExciseEanVolume> exciseEanVolumeData, Guid? sizeId, decimal amount)
        {
            OrderItemId = orderItemId;
            RawProductId = rawProductId;
            MenuItemId = menuItemId;
            // The list is stored as passed, not copied, so later changes to the caller's list show
            // here.
            ExciseEanVolumeData = exciseEanVolumeData;
            SizeId = sizeId;
            Amount = amount;
        }

        /// <summary>
        /// Only Amount can be changed after construction; all other values are fixed by the
        /// constructor.
        /// </summary>
        public Guid OrderItemId { get; }
        public Guid RawProductId { get; }
        public Guid MenuItemId { get; }
        public List<ExciseEanVolume> ExciseEanVolumeData { get; }
        /// <summary>
        /// Id размера для блюд с размером.
        /// </summary>
        public Guid? SizeId { get; }

        /// <summary>
        /// Доля продажи в десятичном формате (например, 0.333333 для 1/3).
        /// </summary>
        public decimal Amount { get; set; }
    }
}
