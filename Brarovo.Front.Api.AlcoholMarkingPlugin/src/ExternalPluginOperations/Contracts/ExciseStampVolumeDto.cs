/*
 * Serializable pair of an excise stamp and a decimal volume, used as the element type of
 * BlockStrongAlcoholVolumesRequest.
 */
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class ExciseStampVolumeDto
    {
        [DataMember(Order = 1)]
        public string ExciseStamp { get; set; }
        [DataMember(Order = 2)]
        public decimal Volume { get; set; }
    }
}
