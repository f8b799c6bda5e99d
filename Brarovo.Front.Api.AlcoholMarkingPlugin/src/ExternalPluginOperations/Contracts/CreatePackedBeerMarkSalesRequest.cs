/*
 * Request contract for sales of one product in an order and session at a given time. Amount is a
 * whole-number int here, not the decimal used by CreateCommonMarkSaleRequest.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class CreatePackedBeerMarkSalesRequest
    {
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 2)]
        public DateTime SaleDateTime { get; set; }

        [DataMember(Order = 3)]
        public Guid OrderId { get; set; }

        [DataMember(Order = 4)]
        public string CafeSessionNumber { get; set; }

        [DataMember(Order = 5)]
        public int Amount { get; set; }
    }
}
