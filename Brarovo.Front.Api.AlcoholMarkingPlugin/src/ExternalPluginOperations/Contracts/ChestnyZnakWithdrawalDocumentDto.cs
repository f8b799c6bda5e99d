/*
 * Serializable withdrawal document record. It carries its reason and product group as enums, the
 * marks it covers, its state and error text, and an optional ConnectToTapDocumentId. It implements
 * IChestnyZnakWithdrawalDocumentEntityItem.
 */
using System;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class ChestnyZnakWithdrawalDocumentDto : IChestnyZnakWithdrawalDocumentEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public DateTime CreationDateTime { get; set; }

        [DataMember(Order = 3)]
        public DateTime? RequestDateTime { get; set; }

        [DataMember(Order = 4)]
        public WithdrawalReason WithdrawalReason { get; set; }

        [DataMember(Order = 5)]
        public ProductGroup ProductGroup { get; set; }

        [DataMember(Order = 6)]
        public Guid? DocumentId { get; set; }

        [DataMember(Order = 7)]
        public ChestnyZnakDocumentInfoState State { get; set; }

        [DataMember(Order = 8)]
        public string ErrorDescription { get; set; }

        /// <summary>
        /// All marks travel in one string rather than an array. How they are joined is decided by
        /// whoever fills the field, not by this class.
        /// </summary>
        [DataMember(Order = 9)]
        public string CommodityMarks { get; set; }

        [DataMember(Order = 10)]
        public Guid? ConnectToTapDocumentId { get; set; }
    }
}
