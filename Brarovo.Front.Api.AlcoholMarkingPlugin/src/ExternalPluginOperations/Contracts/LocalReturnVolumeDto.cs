/*
 * Serializable record with an id, a product id and a cocktails volume. It implements
 * ILocalReturnVolumeEntityItem.
 */
using System;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class LocalReturnVolumeDto : ILocalReturnVolumeEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        /// <summary>
        /// CocktailsVolume is an int, while most volumes in these contracts are decimal, so
        /// fractional values cannot be carried.
        /// </summary>
        [DataMember(Order = 2)]
        public int CocktailsVolume { get; set; }
        
        [DataMember(Order = 3)] 
        public Guid ProductId { get; set; }
    }
}
