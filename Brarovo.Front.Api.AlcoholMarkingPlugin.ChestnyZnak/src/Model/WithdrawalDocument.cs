using Newtonsoft.Json;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Converters;
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
    /// <summary>
    /// Информация о выходе из оборота КЕГ
    /// </summary>
    internal sealed class WithdrawalDocument
    {
        /// <summary>
        /// ИНН участника оборота, выводящего из оборота кеги с пивом
        /// </summary>
        [JsonProperty("inn")]
        public string Inn { get; set; }

        /// <summary>
        /// Операция документа. Образец заполнения - PRODUCTION_USE
        /// </summary>
        [JsonProperty("action")]
        public string Action { get; set; }

        /// <summary>
        /// Дата операции документа. Образец заполнения - 2020-08-01
        /// </summary>
        [JsonProperty("action_date")]
        [JsonConverter(typeof(DateTimeConverter), "yyyy-MM-dd")]
        public DateTime RequestDate { get; set; }

        /// <summary>
        /// Тип реализации (необходимость закрытия или перемещения на внутренний счет ЕГАИС и изменения мест ХГБ). Образец заполнения - OTHER
        /// </summary>
        [JsonProperty("document_type")]
        public string PrimaryDocumentType { get; set; }

        /// <summary>
        /// Кастомное название типа документа. Образец заполнения - Кассовый чек
        /// </summary>
        [JsonProperty("primary_document_custom_name")]
        public string PrimaryDocumentName { get; set; }

        /// <summary>
        /// Номер документа. Образец заполнения - 2444
        /// </summary>
        [JsonProperty("document_number")]
        public string PrimaryDocumentNumber { get; set; }

        /// <summary>
        /// Дата документа. Образец заполнения - 2020-08-01
        /// </summary>
        [JsonProperty("document_date")]
        [JsonConverter(typeof(DateTimeConverter), "yyyy-MM-dd")]
        public DateTime? PrimaryDocumentDate { get; set; }

        /// <summary>
        /// Информация о данных с выходом из оборота КЕГ. Образец заполнения: [{"cis": "SBSSFSSS1213"}]
        /// </summary>
        [JsonProperty("products")]
        public List<KegProductData> Products { get; set; }

        /// <summary>
        /// КПП участника оборота, выводящего из оборота кеги с пивом. Обязательно для participantType = ORG_ESF
        /// </summary>
        [JsonProperty("kpp")]
        public string Kpp { get; set; }

        /// <summary>
        /// Код ФИАС по месту нахождения пивного отборщика. Образец заполнения - 0b904b9b-f1ea-4bd0-63d8-bfb04b92e8d5
        /// </summary>
        [JsonProperty("fias_id")]
        public string FiasId { get; set; }
    }
}
