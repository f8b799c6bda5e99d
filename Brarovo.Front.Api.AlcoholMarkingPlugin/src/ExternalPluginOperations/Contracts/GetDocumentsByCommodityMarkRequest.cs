/*
 * Request contract that carries the commodity marks whose documents are looked up.
 */
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class GetDocumentsByCommodityMarkRequest
    {
        /// <summary>
        /// The Order values fix the member sequence in serialization.
        /// </summary>
        [DataMember(Order = 1)]
        public string[] CommodityMarks { get; set; }
    }
}
