/*
 * Serializable sale record of a Gtin within an order, with product, amount, sale time, cheque and
 * session numbers, product group and an optional document id. It implements
 * ICommonMarkSaleEntityItem.
 */
using System;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class CommonMarkSaleDto : ICommonMarkSaleEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public string Gtin { get; set; }

        [DataMember(Order = 3)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 4)]
        public decimal Amount { get; set; }

        [DataMember(Order = 5)]
        public DateTime SaleDateTime { get; set; }

        [DataMember(Order = 6)]
        public Guid OrderId { get; set; }

        [DataMember(Order = 7)]
        public string ChequeNumber { get; set; }

        [DataMember(Order = 8)]
        public string CafeSessionNumber { get; set; }

        [DataMember(Order = 9)]
        public string ProductGroup { get; set; }

        /// <summary>
        /// DocumentId is the only nullable member. CreateCommonMarkSaleRequest has no such field,
        /// so it cannot be supplied through that request.
        /// </summary>
        [DataMember(Order = 10)]
        public Guid? DocumentId { get; set; }
    }
}
