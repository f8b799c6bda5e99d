/*
 * Request contract with one commodity mark, a creation time and a document id.
 * CreateWithdrawalDocumentRequest, by contrast, carries a reason, a group and a marks string.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class CreateDraughtBeerWithdrawalDocumentRequest
    {
        [DataMember(Order = 1)]
        public string CommodityMark { get; set; }

        [DataMember(Order = 2)]
        public DateTime CreationDateTime { get; set; }

        [DataMember(Order = 3)]
        public Guid DraughtBeerDocumentId { get; set; }
    }
}
