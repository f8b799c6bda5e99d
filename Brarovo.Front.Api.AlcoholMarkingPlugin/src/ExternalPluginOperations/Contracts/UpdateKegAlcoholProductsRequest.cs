/*
 * Request data contract carrying two arrays of product ids, one of added and one of deleted keg
 * alcohol products, in member order.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class UpdateKegAlcoholProductsRequest
    {
        [DataMember(Order = 1)]
        public Guid[] AddedProducts { get; set; }

        [DataMember(Order = 2)]
        public Guid[] DeletedProducts { get; set; }
    }
}
