/*
 * Request contract with a creation time, a withdrawal reason, a product group and all mark codes
 * in a single string. Its enums are the same data-layer types that
 * ChestnyZnakWithdrawalDocumentDto uses.
 */
using System;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class CreateWithdrawalDocumentRequest
    {
        [DataMember(Order = 1)]
        public DateTime CreationDateTime { get; set; }

        [DataMember(Order = 2)]
        public WithdrawalReason WithdrawalReason { get; set; }

        [DataMember(Order = 3)]
        public ProductGroup ProductGroup { get; set; }

        [DataMember(Order = 4)]
        public string MarkCodes { get; set; }
    }
}
