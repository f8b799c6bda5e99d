/*
 * Thin wrappers over Newtonsoft's JsonConvert with default settings, so text written here and text
 * read back follow the same conventions. The StringContent and byte forms both build on
 * SerializeToString.
 */
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers
{
    public static class JsonConverter
    {
        public static string SerializeToString<T>(T objectToSerialize)
        {
            // A null argument serializes to the text null.
            return JsonConvert.SerializeObject(objectToSerialize);
        }

        /// <summary>
        /// The body is UTF-8 text with the content type application/json.
        /// </summary>
        public static StringContent SerializeToStringContent<T>(T objectToSerialize)
        {
            string json = SerializeToString(objectToSerialize);

            return new StringContent(json, Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// The JSON text as UTF-8 bytes.
        /// </summary>
        public static byte[] SerializeToBytes<T>(T objectToSerialize)
        {
            return Encoding.UTF8.GetBytes(SerializeToString(objectToSerialize));
        }

        public static T DeserializeFromString<T>(string content)
        {
            return JsonConvert.DeserializeObject<T>(content);
        }
    }
}
