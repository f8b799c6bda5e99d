/*
 * Request contract pairing one excise stamp with a decimal volume, with no product id or name.
 */
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class ChangeExciseStampVolumeRequest
    {
        [DataMember(Order = 1)]
        public string ExciseStamp { get; set; }

        [DataMember(Order = 2)]
        public decimal Volume { get; set; }
    }
}
