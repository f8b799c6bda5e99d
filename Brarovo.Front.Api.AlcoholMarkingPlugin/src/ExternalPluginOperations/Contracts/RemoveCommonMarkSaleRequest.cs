/*
 * Request contract describing a sale by Gtin, product, amount, order and session number. It has no
 * sale Id, SaleDateTime or cheque number, so those cannot be passed.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class RemoveCommonMarkSaleRequest
    {
        [DataMember(Order = 1)]
        public string Gtin { get; set; }
     
        [DataMember(Order = 2)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 3)]
        public decimal Amount { get; set; }

        [DataMember(Order = 4)]
        public Guid OrderId { get; set; }

        [DataMember(Order = 5)]
        public string CafeSessionNumber { get; set; }
    }
}
