/*
 * Response contract that returns the ChestnyZnakDocumentInfoDto documents found for the requested
 * commodity marks.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class GetDocumentsByCommodityMarkResponse
    {
        [DataMember(Order = 1)]
        public List<ChestnyZnakDocumentInfoDto> Documents { get; set; }
    }
}
