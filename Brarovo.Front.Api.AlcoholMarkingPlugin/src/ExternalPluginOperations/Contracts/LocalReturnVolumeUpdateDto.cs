/*
 * Update contract keyed by product id that carries an int Volume. Unlike LocalReturnVolumeDto, it
 * has no record Id.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class LocalReturnVolumeUpdateDto
    {
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 2)]
        public int Volume { get; set; }
    }
}
