/*
 * Plain data class, not an Exception subclass, that Newtonsoft.Json fills from an error body with
 * errorCode, errorMessage and errorObject fields.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Exceptions
{
    internal sealed class DocumentException
    {
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
        [JsonProperty("errorObject")]
        public string ErrorObject { get; set; }
    }
}
