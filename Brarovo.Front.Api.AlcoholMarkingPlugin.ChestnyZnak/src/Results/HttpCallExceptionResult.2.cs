/*
 * JSON shape of a failed call's body, whose error_message ProcessResponse puts into the
 * CallerException text.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results
{
    internal sealed class HttpCallExceptionResult
    {
        [JsonProperty("error_message")] public string ErrorMessage { get; set; }
    }
}
