/*
 * JSON shape of an error entry with a code, a message and a related object, read from errorCode,
 * errorMessage and errorObject.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results
{
    internal sealed class DocumentExceptionResult
    {
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }


        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }


        [JsonProperty("errorObject")]
        public string ErrorObject { get; set; }
    }
}
