using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results
{
    /// <summary>
    /// Object, which is returned by GetDocuments request that had error state.
    /// </summary>
    public sealed class DocumentExceptionResult
    {
        /// <summary>
        /// Error code.
        /// </summary>
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        /// <summary>
        /// Error message.
        /// </summary>
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Error object.
        /// </summary>
        [JsonProperty("errorObject")]
        public string ErrorObject { get; set; }
    }
}
