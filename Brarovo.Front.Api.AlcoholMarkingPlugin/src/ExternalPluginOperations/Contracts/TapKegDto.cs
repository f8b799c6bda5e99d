/*
 * Data contract for a tap keg that implements its entity item interface. Apart from Id, every
 * member can be null, so a keg may be sent without a product, name, mark, date, expiration or
 * volume.
 */
using System;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class TapKegDto : ITapKegEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public string Name { get; set; }

        [DataMember(Order = 3)]
        public Guid? ProductId { get; set; }

        [DataMember(Order = 4)]
        public string CommodityMark { get; set; }

        /// <summary>
        /// Inside this class the property name DateTime matches the System type; the member's own
        /// type still resolves to System.DateTime?.
        /// </summary>
        [DataMember(Order = 5)]
        public DateTime? DateTime { get; set; }

        [DataMember(Order = 6)]
        public int? Expiration { get; set; }

        [DataMember(Order = 7)]
        public decimal? Volume { get; set; }
    }
}
