/*
 * Response contract returning the matching documents as a list of ChestnyZnakDocumentInfoDto. The
 * list stays null if it is never set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class GetDocumentsByCommodityMarkResponse
    {
        [DataMember(Order = 1)]
        public List<ChestnyZnakDocumentInfoDto> Documents { get; set; }
    }
}
