using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
    /// <summary>
    /// Информация о выходе из оборота КЕГ
    /// </summary>
    internal class KegProductData
    {
        /// <summary>
        /// КИ (СИ) единицы товара, промаркированного средством идентификации КЕГ
        /// </summary>
        [JsonProperty("cis")]
        public string CommodityMark { get; set; }
    }
}
