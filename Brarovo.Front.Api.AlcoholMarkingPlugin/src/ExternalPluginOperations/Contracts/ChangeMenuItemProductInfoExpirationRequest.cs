/*
 * Request contract with a product id and an Expiration value. Expiration is a plain int here, so
 * it cannot be sent as null, unlike the int? in MenuItemProductInfoDto.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class ChangeMenuItemProductInfoExpirationRequest
    {
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 2)]
        public int Expiration { get; set; }
    }
}
