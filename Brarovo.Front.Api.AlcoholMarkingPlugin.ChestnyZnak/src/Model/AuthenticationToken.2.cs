/*
 * JSON shape of the bearer token returned by sign-in, read from the "token" field.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
    internal sealed class AuthenticationToken
    {
        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
