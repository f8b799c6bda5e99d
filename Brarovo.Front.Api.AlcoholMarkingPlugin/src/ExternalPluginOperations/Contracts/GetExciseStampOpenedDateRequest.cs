/*
 * Request contract with an optional product id, an excise stamp and an optional cocktails flag.
 * Both nullable members let a caller send null for an unspecified value.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class GetExciseStampOpenedDateRequest
    {
        [DataMember(Order = 1)]
        public Guid? ProductId { get; set; }

        [DataMember(Order = 2)]
        public string ExciseStamp { get; set; }

        [DataMember(Order = 3)]
        public bool? IsCocktailsVolume { get; set; }
    }
}
