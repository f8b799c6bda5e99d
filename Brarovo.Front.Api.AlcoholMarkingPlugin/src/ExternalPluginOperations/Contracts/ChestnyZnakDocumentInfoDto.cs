/*
 * Serializable record of one document tied to a commodity mark and a product, with its timestamps,
 * two state values, error text and volume. It implements IChestnyZnakDocumentInfoEntityItem, so
 * the same object crosses the boundary and serves as that entity interface.
 */
using System;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class ChestnyZnakDocumentInfoDto : IChestnyZnakDocumentInfoEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 3)]
        public string CommodityMark { get; set; }

        [DataMember(Order = 4)]
        public DateTime ConnectDateTime { get; set; }

        /// <summary>
        /// ExpirationDateTime, RequestDateTime, the two document ids and Volume are nullable, so
        /// readers must handle null for each.
        /// </summary>
        [DataMember(Order = 5)]
        public DateTime? ExpirationDateTime { get; set; }

        [DataMember(Order = 6)]
        public DateTime? RequestDateTime { get; set; }

        [DataMember(Order = 7)]
        public Guid? ChestnyZnakDocumentId { get; set; }

        [DataMember(Order = 8)]
        public ChestnyZnakDocumentInfoState ChestnyZnakState { get; set; }

        [DataMember(Order = 9)]
        public string ChestnyZnakErrorDescription { get; set; }

        [DataMember(Order = 10)]
        public Guid? BaseDocumentId { get; set; }

        [DataMember(Order = 11)]
        public EgaisSendState EgaisSendState { get; set; }

        [DataMember(Order = 12)]
        public decimal? Volume { get; set; }
    }
}
