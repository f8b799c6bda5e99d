/*
 * Serializable wrapper of a single product id. It implements IKegAlcoholProductEntityItem, so it
 * can be passed as that entity interface.
 */
using System;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class KegAlcoholProductDto : IKegAlcoholProductEntityItem
    {
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }
    }
}
