using System;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
    /// <summary>
    /// Object, to be signed for authentication.
    /// </summary>
    internal sealed class AuthorizationToken
    {
        /// <summary>
        /// Token Guid.
        /// </summary>
        [JsonProperty("uuid")]
        public Guid UuId { get; set; }

        /// <summary>
        /// Token data.
        /// </summary>
        [JsonProperty("data")]
        public string Data { get; set; }

        /// <summary>
        /// Inn.
        /// </summary>
        [JsonProperty("inn")]
        public string Inn { get; set; }
    }
}
