/*
 * Maps a GTIN and its quantity to the gtin and gtin_quantity JSON fields.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
    internal sealed class ChequeProductData
    {
        [JsonProperty("gtin")]
        public string Gtin { get; set; }


        [JsonProperty("gtin_quantity")]
        public int Quantity { get; set; }
    }
}
