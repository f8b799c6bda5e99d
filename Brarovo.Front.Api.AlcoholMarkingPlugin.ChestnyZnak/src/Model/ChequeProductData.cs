using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
    /// <summary>
    /// Информация о проданном продукте
    /// </summary>
    internal sealed class ChequeProductData
    {
        /// <summary>
        /// Код товара
        /// </summary>
        [JsonProperty("gtin")]
        public string Gtin { get; set; }

        /// <summary>
        /// Количество
        /// </summary>
        [JsonProperty("gtin_quantity")]
        public int Quantity { get; set; }
    }
}
