using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Converters;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
    /// <summary>
    /// Данные об отгрузке пива
    /// </summary>
    internal sealed class OsuDocument
    {
        /// <summary>
        /// Action, document_type and primary_document_custom_name come from getter-only constants,
        /// so every document sends the same values and a caller cannot change them. All dates are
        /// written as yyyy-MM-dd, so the time of day is dropped. Products are sent as the list of
        /// ChequeProductData.
        /// </summary>
        [JsonProperty("inn")]
        public string Inn { get; set; }

        /// <summary>
        /// Операция документа.
        /// </summary>
        [JsonProperty("action")]
        public string Action => "PRODUCTION_USE";

        /// <summary>
        /// Дата операции документа.
        /// </summary>
        [JsonProperty("action_date")]
        [JsonConverter(typeof(DateTimeConverter), "yyyy-MM-dd")]
        public DateTime RequestDate { get; set; }

        /// <summary>
        /// Тип реализации (необходимость закрытия или перемещения на внутренний счет ЕГАИС и изменения мест ХГБ).
        /// У нас будет - OTHER
        /// </summary>
        [JsonProperty("document_type")]
        public string PrimaryDocumentType => "OTHER";

        /// <summary>
        /// Название документа.
        /// У нас будет - Кассовый чек
        /// </summary>
        [JsonProperty("primary_document_custom_name")]
        public string PrimaryDocumentName => "Кассовый чек";

        /// <summary>
        /// Номер исходного документа на отгрузку (реализацию). 
        /// Номер чека. Id чека на экзе. Нужно будет, в случае приемки кегов, привязать операцию приемки к исходному документу с указанным номером.
        /// </summary>
        [JsonProperty("document_number")]
        public string PrimaryDocumentNumber { get; set; }

        /// <summary>
        /// Дата исходного документа на отгрузку (реализацию).
        /// Дата закрытия чека.
        /// </summary>
        [JsonProperty("document_date")]
        [JsonConverter(typeof(DateTimeConverter), "yyyy-MM-dd")]
        public DateTime PrimaryDocumentDate { get; set; }

        /// <summary>
        /// Список кегов/бочек
        /// </summary>
        [JsonProperty("products")]
        public List<ChequeProductData> PrimaryDocuments { get; set; }
    }
}
