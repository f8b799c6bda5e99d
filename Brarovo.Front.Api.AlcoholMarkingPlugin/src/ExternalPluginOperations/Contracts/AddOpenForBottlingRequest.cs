/*
 * Request contract carrying a product id, its name and Ean, a set of excise stamps, an opening
 * date and a volume.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class AddOpenForBottlingRequest
    {
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 2)]
        public string ProductName { get; set; }

        /// <summary>
        /// Only one OpeningDate and one Volume go with the whole array, so every stamp in a single
        /// request shares them.
        /// </summary>
        [DataMember(Order = 3)]
        public string[] ExciseStamps { get; set; }

        [DataMember(Order = 4)]
        public string Ean { get; set; }

        [DataMember(Order = 5)]
        public DateTime OpeningDate { get; set; }

        [DataMember(Order = 6)]
        public decimal Volume { get; set; }
    }
}
