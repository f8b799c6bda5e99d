/*
 * Describes one strong alcohol order item: its order item, raw product, menu item, optional size,
 * amount and its list of excise EAN volume records. Only Amount can change after construction. The
 * list reference is fixed, but it points to the list the caller passed in.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.StrongAlcohol
{
    internal class OrderItemStrongAlcoholInfoJson
    {
        public OrderItemStrongAlcoholInfoJson(
            Guid orderItemId,
            Guid rawProductId,
            Guid menuItemId,
            List<ExciseEanVolume> exciseEanVolumeData,
            Guid? sizeId,
            decimal amount)
        {
            OrderItemId = orderItemId;
            RawProductId = rawProductId;
            MenuItemId = menuItemId;
            ExciseEanVolumeData = exciseEanVolumeData;
            SizeId = sizeId;
            Amount = amount;
        }

        public Guid OrderItemId { get; }

        public Guid RawProductId { get; }

        public Guid MenuItemId { get; }

        public List<ExciseEanVolume> ExciseEanVolumeData { get; }

        public Guid? SizeId { get; }

        public decimal Amount { get; set; }
    }
}
