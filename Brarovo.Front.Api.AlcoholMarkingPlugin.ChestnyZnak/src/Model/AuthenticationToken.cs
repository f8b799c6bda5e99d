using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
    /// <summary>
    /// Object in which token, which is received in response.
    /// </summary>
    public sealed class AuthenticationToken
    {
        /// <summary>
        /// Authentication token.
        /// </summary>
        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
