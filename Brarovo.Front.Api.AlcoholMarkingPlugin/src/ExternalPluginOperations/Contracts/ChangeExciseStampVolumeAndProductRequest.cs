/*
 * Request contract naming one excise stamp with the product id, product name and volume to set for
 * it. Nothing here validates the values, so checks belong to the receiver.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class ChangeExciseStampVolumeAndProductRequest
    {
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 2)]
        public string ProductName { get; set; }

        [DataMember(Order = 3)]
        public string ExciseStamp { get; set; }

        [DataMember(Order = 4)]
        public decimal Volume { get; set; }
    }
}
