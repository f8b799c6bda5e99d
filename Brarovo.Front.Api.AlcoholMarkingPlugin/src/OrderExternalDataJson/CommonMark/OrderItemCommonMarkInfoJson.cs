using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark
{
    /// <summary>
    /// Данные о товаре, который помечается общим кодом маркировки, в позиции заказа.
    /// </summary>
    internal sealed class OrderItemCommonMarkInfoJson
    {
        /// <summary>
        /// Both values are fixed after construction. The gtin is stored as given, with no check for
        /// null, empty or duplicate codes.
        /// </summary>
        public OrderItemCommonMarkInfoJson(Guid productId, string gtin)
        {
            ProductId = productId;
            Gtin = gtin;
        }

        /// <summary>
        /// Id товара из ресто.
        /// </summary>
        public Guid ProductId { get; }

        /// <summary>
        /// Код товара, полученный при отработке акцизных марок.
        /// </summary>
        public string Gtin { get; }
    }
}
