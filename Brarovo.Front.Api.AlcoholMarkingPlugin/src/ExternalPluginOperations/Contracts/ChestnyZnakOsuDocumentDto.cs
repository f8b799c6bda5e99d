/*
 * Serializable document record with creation and request times, a product group, an optional
 * document id, a state and error text. It implements IChestnyZnakOsuDocumentEntityItem.
 */
using System;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class ChestnyZnakOsuDocumentDto : IChestnyZnakOsuDocumentEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public DateTime CreationDateTime { get; set; }

        [DataMember(Order = 3)]
        public DateTime? RequestDateTime { get; set; }

        /// <summary>
        /// ProductGroup is a plain string here, while the withdrawal record uses the ProductGroup
        /// enum, so values do not pass between the two without conversion.
        /// </summary>
        [DataMember(Order = 4)]
        public string ProductGroup { get; set; }

        [DataMember(Order = 5)]
        public Guid? DocumentId { get; set; }

        [DataMember(Order = 6)]
        public ChestnyZnakDocumentInfoState State { get; set; }

        [DataMember(Order = 7)]
        public string ErrorDescription { get; set; }
    }
}
