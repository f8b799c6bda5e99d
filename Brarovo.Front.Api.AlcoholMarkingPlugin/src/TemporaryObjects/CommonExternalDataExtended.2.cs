using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects
{
    /// <summary>
    /// Holds the per-order common-mark data together with two flags that tell the caller whether
    /// the stored order data must be rewritten and whether every GTIN was filled.
    /// </summary>
    internal sealed class CommonExternalDataExtended
    {
        public CommonExternalDataExtended()
        {
        }

        /// <summary>
        /// The third argument is stored as IsAllGtinsFilled despite its parameter name.
        /// </summary>
        public CommonExternalDataExtended(
            OrderCommonMarkInfoJson orderBeerExternalData,
            bool isNeedUpdateExternalData,
            bool isAllPackedBeerFilled)
        {
            OrderExternalData = orderBeerExternalData;
            IsNeedUpdateExternalData = isNeedUpdateExternalData;
            IsAllGtinsFilled = isAllPackedBeerFilled;
        }

        /// <summary>
        /// Данные о выбранном пиве в заказе.
        /// </summary>
        public OrderCommonMarkInfoJson OrderExternalData { get; set; }

        /// <summary>
        /// Признак того, что нужно обновить данные закрытого заказа в БД.
        /// </summary>
        public bool IsNeedUpdateExternalData { get; set; }

        /// <summary>
        /// Признак того, что данные в заказе правильные.
        /// </summary>
        public bool IsAllGtinsFilled { get; set; }
    }
}
