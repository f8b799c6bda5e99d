/*
 * Request contract for saving a config, with the terminal given as a TerminalDto.
 */
using System;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class SaveConfigRequest
    {
        [DataMember(Order = 1)]
        public Config Config { get; set; }

        [DataMember(Order = 2)]
        public TerminalDto Terminal { get; set; }

        /// <summary>
        /// Defaults to true, matching the default of the checkConfigState parameter in the save
        /// call.
        /// </summary>
        [DataMember(Order = 3)]
        public bool CheckConfigState { get; set; } = true;
    }

    [DataContract]
    public class TerminalDto
    {
        /// <summary>
        /// Filled from the id element of the caller's terminal tuple.
        /// </summary>
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public bool IsMain { get; set; }
    }
}
