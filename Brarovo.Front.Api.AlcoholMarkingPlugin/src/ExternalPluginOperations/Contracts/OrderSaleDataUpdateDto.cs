/*
 * Data contract holding an Id plus the two volume fields of an order sale record, serialized in
 * declared member order.
 */
#nullable enable
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class OrderSaleDataUpdateDto
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public int ClosedVolume { get; set; }

        [DataMember(Order = 3)]
        public int CocktailsVolume { get; set; }
    }
}
