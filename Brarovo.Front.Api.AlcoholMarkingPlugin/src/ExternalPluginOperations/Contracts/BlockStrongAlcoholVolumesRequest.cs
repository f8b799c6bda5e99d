/*
 * Request contract with an array of stamp and volume pairs plus an optional last operation date,
 * which is null when the caller gives none.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class BlockStrongAlcoholVolumesRequest
    {
        [DataMember(Order = 1)]
        public ExciseStampVolumeDto[] ExciseStampVolumes { get; set; }

        [DataMember(Order = 2)]
        public DateTime? LastOperationDate { get; set; }
    }
}
