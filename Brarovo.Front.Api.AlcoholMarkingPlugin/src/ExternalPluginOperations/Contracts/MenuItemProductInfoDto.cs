/*
 * Serializable link between a menu item, with an optional size, and a raw product given by id, Art
 * and name. It also carries a decimal volume, a comment, an IsUse flag, a product type and an
 * optional expiration, and it implements IMenuItemProductInfoEntityItem.
 */
using System;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class MenuItemProductInfoDto : IMenuItemProductInfoEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public Guid RawProductId { get; set; }

        [DataMember(Order = 3)] 
        public string RawProductArt { get; set; }
        
        [DataMember(Order = 4)]
        public string RawProductName { get; set; }

        [DataMember(Order = 5)]
        public Guid MenuItemId { get; set; }

        /// <summary>
        /// SizeId is nullable, so a record with no size is allowed.
        /// </summary>
        [DataMember(Order = 6)]
        public Guid? SizeId { get; set; }

        [DataMember(Order = 7)]
        public decimal Volume { get; set; }

        [DataMember(Order = 8)]
        public string Comment { get; set; }

        /// <summary>
        /// MenuItemProductInfoIsUseUpdateDto carries this same flag together with only the record
        /// Id.
        /// </summary>
        [DataMember(Order = 9)]
        public bool IsUse { get; set; }

        [DataMember(Order = 10)]
        public AlcoholProductType AlcoholProductType { get; set; }

        [DataMember(Order = 11)]
        public int? Expiration { get; set; }
    }
}
