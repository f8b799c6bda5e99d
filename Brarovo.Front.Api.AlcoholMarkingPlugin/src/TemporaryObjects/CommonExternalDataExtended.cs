/*
 * Carries an order's common-mark external data together with two flags: whether that data must be
 * written back, and whether all GTINs are filled.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects
{
    internal sealed class CommonExternalDataExtended
    {
        /// <summary>
        /// Leaves OrderExternalData null and both flags false.
        /// </summary>
        public CommonExternalDataExtended()
        {
        }

        /// <summary>
        /// The third argument sets IsAllGtinsFilled.
        /// </summary>
        public CommonExternalDataExtended(OrderCommonMarkInfoJson orderBeerExternalData, bool isNeedUpdateExternalData, bool isAllPackedBeerFilled)
        {
            OrderExternalData = orderBeerExternalData;
            IsNeedUpdateExternalData = isNeedUpdateExternalData;
            IsAllGtinsFilled = isAllPackedBeerFilled;
        }

        public OrderCommonMarkInfoJson OrderExternalData { get; set; }

        public bool IsNeedUpdateExternalData { get; set; }

        public bool IsAllGtinsFilled { get; set; }
    }
}
