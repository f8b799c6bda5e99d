/*
 * Request contract that ties a mark code and product to a tap at a given time. The DataMember
 * orders fix the element sequence on the wire, so renumbering them breaks the peer.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class AddKegOnTapRequest
    {
        [DataMember(Order = 1)]
        public Guid TapId { get; set; }

        [DataMember(Order = 2)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 3)]
        public string MarkCode { get; set; }

        [DataMember(Order = 4)]
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Expiration and Volume are nullable, so null is a valid way to leave either out.
        /// </summary>
        [DataMember(Order = 5)]
        public int? Expiration { get; set; }

        [DataMember(Order = 6)]
        public decimal? Volume { get; set; }
    }
}
