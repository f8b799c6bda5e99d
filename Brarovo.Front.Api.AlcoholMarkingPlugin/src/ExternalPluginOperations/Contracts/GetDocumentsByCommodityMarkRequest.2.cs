/*
 * Request contract carrying the commodity marks to look documents up by, as a string array.
 */
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class GetDocumentsByCommodityMarkRequest
    {
        [DataMember(Order = 1)]
        public string[] CommodityMarks { get; set; }
    }
}
