/*
 * Request contract pairing a tap id with a new name. Nothing here rejects a null or empty name.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class EditTapNameRequest
    {
        [DataMember(Order = 1)]
        public Guid TapId { get; set; }

        [DataMember(Order = 2)]
        public string NewName { get; set; }
    }
}
