/*
 * JSON shape of the auth/key challenge, which AuthorizationService also reuses as the sign-in body
 * with Data replaced by its signature.
 */
using System;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
    internal sealed class AuthorizationToken
    {
        [JsonProperty("uuid")]
        public Guid UuId { get; set; }


        [JsonProperty("data")]
        public string Data { get; set; }


        [JsonProperty("inn")]
        public string Inn { get; set; }
    }
}
