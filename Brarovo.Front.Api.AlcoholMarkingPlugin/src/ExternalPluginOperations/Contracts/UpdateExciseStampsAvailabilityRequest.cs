/*
 * Request data contract pairing an array of excise stamps with a single IsActive flag shared by
 * the whole array.
 */
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class UpdateExciseStampsAvailabilityRequest
    {
        [DataMember(Order = 1)]
        public string[] ExciseStamps { get; set; }

        [DataMember(Order = 2)]
        public bool IsActive { get; set; }
    }
}
