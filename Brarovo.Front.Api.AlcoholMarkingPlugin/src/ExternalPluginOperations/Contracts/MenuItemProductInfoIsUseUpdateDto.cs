/*
 * Update contract carrying only a record Id and a new IsUse value, a narrow counterpart of the
 * IsUse field in MenuItemProductInfoDto.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class MenuItemProductInfoIsUseUpdateDto
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public bool IsUse { get; set; }
    }
}
