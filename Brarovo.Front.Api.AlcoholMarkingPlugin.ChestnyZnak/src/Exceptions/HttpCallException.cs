/*
 * Data class, not an Exception, mapping a JSON body's snake_case error_message field.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Exceptions
{
    internal sealed class HttpCallException
    {
        [JsonProperty("error_message")]
        public string ErrorMessage { get; set; }
    }
}
