/*
 * Converts between objects and JSON for HTTP bodies: Serialize produces UTF-8 application/json
 * content, and DeserializeBytes decodes UTF-8 response bytes, special-casing CreateDocumentResult.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers
{
    internal static class JsonConverter
    {
        public static StringContent Serialize<T>(T objectToSerialize)
        {
            return new StringContent(JsonConvert.SerializeObject(objectToSerialize), Encoding.UTF8, "application/json");
        }

        public static T DeserializeBytes<T>(byte[] bytes)
        {
            var s = Encoding.UTF8.GetString(bytes);
            // A CreateDocumentResult body is read as bare GUID text, not JSON; a failed parse is
            // not reported.
            if (typeof(T) == typeof(CreateDocumentResult))
            {
                Guid.TryParse(s, out var value);
                // Casting through object is required because a generic T cannot convert directly
                // to a concrete type.
                return (T) (object) new CreateDocumentResult {Id = value};
            }

            return JsonConvert.DeserializeObject<T>(s);
        }
    }
}
