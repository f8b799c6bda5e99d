/*
 * Request contract with a product, a mark code, a connection time, an optional expiration, a
 * non-nullable base document id and an optional volume. These mirror fields of
 * ChestnyZnakDocumentInfoDto, where BaseDocumentId is nullable.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class RecreateDraughtBeerDocumentRequest
    {
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 2)]
        public string MarkCode { get; set; }

        [DataMember(Order = 3)]
        public DateTime ConnectionDateTime { get; set; }

        [DataMember(Order = 4)]
        public DateTime? ExpirationDateTime { get; set; }

        [DataMember(Order = 5)]
        public Guid BaseDocumentId { get; set; }

        [DataMember(Order = 6)]
        public decimal? Volume { get; set; }
    }
}
