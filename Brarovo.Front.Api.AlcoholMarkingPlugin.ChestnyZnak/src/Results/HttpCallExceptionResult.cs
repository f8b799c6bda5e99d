using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results
{
    /// <summary>
    /// Returned object for failed HttpCall (for example, GetAuthorizationKey).
    /// </summary>
    internal sealed class HttpCallExceptionResult
    {
        /// <summary>
        /// Error message.
        /// </summary>
        [JsonProperty("error_message")]
        public string ErrorMessage { get; set; }
    }
}
