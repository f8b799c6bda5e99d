using Newtonsoft.Json;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Converters;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
    /// <summary>
    /// Описание кегов с пивом
    /// </summary>
    internal sealed class KegCode
    {
        /// <summary>
        /// КИ (СИ) единицы товара, промаркированного средством идентификации КЕГ (old формат - 4 символа в gsn)
        /// </summary>
        [JsonProperty("cis")]
        public string Cis { get; set; }

        /// <summary>
        /// Ориентировочная дата связи. Если эта дата пропущена, но указана дата срока годности, то дата срока годности становится датой ввода в оборот этого СИ
        /// </summary>
        [JsonProperty("connectDate")]
        [JsonConverter(typeof(DateTimeConverter), "yyyy-MM-dd")]
        public DateTime ConnectDate { get; set; }

        /// <summary>
        /// Срок годности (только год и месяц). Если срок годности пропущен, он будет вычислен автоматически (для кег - через 1 месяц после даты ориентировочной связи).
        /// </summary>
        [JsonProperty("expirationDate")]
        [JsonConverter(typeof(DateTimeConverter), "yyyy-MM-dd")]
        public DateTime? ExpirationDate { get; set; }
    }
}
