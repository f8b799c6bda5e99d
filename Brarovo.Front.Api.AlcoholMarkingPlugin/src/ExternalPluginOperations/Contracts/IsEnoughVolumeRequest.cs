/*
 * Request contract with a product, a stamp and a decimal volume. IsCocktailsVolume is a plain bool
 * here, unlike the nullable flag in GetExciseStampOpenedDateRequest, so it stays false when unset.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class IsEnoughVolumeRequest
    {
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 2)]
        public string ExciseStamp { get; set; }

        [DataMember(Order = 3)]
        public decimal Volume { get; set; }

        [DataMember(Order = 4)]
        public bool IsCocktailsVolume { get; set; }
    }
}
