/*
 * Request contract with the inputs for one sale record: Gtin, product, amount, time, order, cheque
 * and session numbers, and product group.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class CreateCommonMarkSaleRequest
    {
        [DataMember(Order = 1)]
        public string Gtin { get; set; }

        [DataMember(Order = 2)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 3)]
        public decimal Amount { get; set; }

        [DataMember(Order = 4)]
        public DateTime SaleDateTime { get; set; }

        [DataMember(Order = 5)]
        public Guid OrderId { get; set; }

        /// <summary>
        /// DataMember gives no Name, so the serialized element name is the property name exactly as
        /// spelled here. Renaming the property changes the contract.
        /// </summary>
        [DataMember(Order = 6)]
        public string ChequNumber { get; set; }

        [DataMember(Order = 7)]
        public string CafeSessionNumber { get; set; }

        [DataMember(Order = 8)]
        public string ProductGroup { get; set; }
    }
}
