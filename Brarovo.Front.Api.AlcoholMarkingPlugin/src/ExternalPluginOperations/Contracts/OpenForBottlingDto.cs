/*
 * Serializable record of one excise stamp for a product, with its name and Ean, an opening date
 * and three nullable volumes. It also holds activity flags, a last operation date and a sent flag,
 * and implements IOpenForBottlingEntityItem.
 */
using System;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class OpenForBottlingDto : IOpenForBottlingEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 3)]
        public string Name { get; set; }

        [DataMember(Order = 4)]
        public string ExciseStamp { get; set; }

        [DataMember(Order = 5)]
        public string Ean { get; set; }

        /// <summary>
        /// In AddOpenForBottlingRequest, OpeningDate and Volume are non-nullable and go with an
        /// array of stamps. Here they are nullable, and each record holds a single ExciseStamp.
        /// </summary>
        [DataMember(Order = 6)]
        public DateTime? OpeningDate { get; set; }

        [DataMember(Order = 7)]
        public decimal? Volume { get; set; }

        [DataMember(Order = 8)]
        public decimal? CocktailsVolume { get; set; }

        [DataMember(Order = 9)]
        public decimal? VolumeInClosedOrder { get; set; }

        [DataMember(Order = 10)]
        public bool IsActiveInUtm { get; set; }

        [DataMember(Order = 11)]
        public bool IsActiveInFront { get; set; }

        [DataMember(Order = 12)]
        public DateTime? LastOperationDate { get; set; }

        [DataMember(Order = 13)]
        public bool IsSentToServer { get; set; }
    }
}
