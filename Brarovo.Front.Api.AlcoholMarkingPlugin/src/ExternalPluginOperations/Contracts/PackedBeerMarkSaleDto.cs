/*
 * Data contract for a packed beer mark sale that implements the matching entity item interface.
 * Unlike the order sale contract, it has no nullable annotations and no equality method, so
 * callers comparing items must check the fields themselves.
 */
using System;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class PackedBeerMarkSaleDto : IPackedBeerMarkSaleEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 3)]
        public DateTime SaleDateTime { get; set; }

        [DataMember(Order = 4)]
        public Guid OrderId { get; set; }

        /// <summary>
        /// Nullable annotations are off here, so this string may be null without any compiler
        /// warning.
        /// </summary>
        [DataMember(Order = 5)]
        public string CafeSessionNumber { get; set; }

        [DataMember(Order = 6)]
        public EgaisSendState EgaisSendState { get; set; }
    }
}
