using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Converters;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results;
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
    /// <summary>
    /// Информация о документе.
    /// </summary>
    public sealed class DocumentContent
    {
        /// <summary>
        /// Номер документа
        /// </summary>
        [JsonProperty("number")]
        public string Number { get; set; }

        /// <summary>
        /// Дата документаx
        /// Format: yyyy-MM-ddTHH:mm:ss.SSS’Z (ISO 8601 представление даты и времени в UTC (Z - указывает, что задан часовой пояс UTC)).
        /// </summary>
        [JsonProperty("docDate")]
        [JsonConverter(typeof(DateTimeConverter), "yyyy-MM-ddTHH:mm:ss.SSS’Z")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Дата регистрации документа ЦРПТ
        /// Format: yyyy-MM-ddTHH:mm:ss.SSS’Z (ISO 8601 представление даты и времени в UTC (Z - указывает, что задан часовой пояс UTC)).
        /// </summary>
        [JsonProperty("receivedAt")]
        [JsonConverter(typeof(DateTimeConverter), "yyyy-MM-ddTHH:mm:ss.SSS’Z")]
        public DateTime ReceivedDate { get; set; }

        /// <summary>
        /// Тип документа. Образец заполнения - LK_RECEIPT
        /// </summary>
        [JsonProperty("type")]
        public DocumentType Type { get; set; }

        /// <summary>
        /// Статус документа. Образец заполнения — IN_PROGRESS
        /// </summary>
        [JsonProperty("status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DocumentStatus Status { get; set; }

        /// <summary>
        /// ИНН отправителя. Документ был отправлен под этим ИНН. Образец заполнения — 7709389481
        /// </summary>
        [JsonProperty("senderInn")]
        public string SenderInn { get; set; }

        /// <summary>
        /// Наименование отправителя. Образец заполнения — ООО "Ростелеком"
        /// </summary>
        [JsonProperty("senderName")]
        public string SenderName { get; set; }

        /// <summary>
        /// Содержимое XML документа конвертированного в json
        /// </summary>
        [JsonProperty("body")]
        public object Body { get; set; }

        /// <summary>
        /// Содержимое XML документа в Base64 строке
        /// </summary>
        [JsonProperty("content")]
        public string Content { get; set; }

        /// <summary>
        /// Ошибки при обработке документа ЦРПТ
        /// </summary>
        [JsonProperty("errors")]
        public List<string> Errors { get; set; }

        /// <summary>
        /// Ошибки на уровне документа
        /// </summary>
        [JsonProperty("docErrors")]
        public List<string> DocErrors { get; set; }

        /// <summary>
        /// Ошибки общей валидации контента (например, XML-схемы) и общих проверок документов (например, уже размещен документ с данным номером)
        /// </summary>
        [JsonProperty("commonErrors")]
        public List<DocumentExceptionResult> CommonErrors { get; set; }

        /// <summary>
        /// Группа товаров по форматам. Образец заполнения — [brandedShoes, brandedShoesBip]
        /// </summary>
        [JsonProperty("productGroup")]
        public List<string> ProductGroup { get; set; }

        /// <summary>
        /// Группа товаров по коду
        /// clothes - 1
        /// shoes - 2
        /// tobacco - 3
        /// perfumery - 4
        /// tires - 5
        /// electronics - 6
        /// pharma - 7
        /// milk - 8
        /// bicycle - 9
        /// wheelchairs - 10
        /// furs - 11
        /// bio_tickets - 12
        /// ncp - 13
        /// car_parts - 14
        /// medical_devices - 15
        /// soft_drinks - 16
        /// beer - 17
        /// otp - 18
        /// water - 19
        /// lp_medicines - 20
        /// appliances - 21
        /// upholstered_furniture - 22
        /// bags - 23
        /// photo - 24
        /// tea - 25
        /// dairy - 26
        /// seafood - 27
        /// fuel - 28
        /// construction_materials - 30
        /// </summary>
        [JsonProperty("productGroupId")]
        public List<int> ProductGroupId { get; set; }

        /// <summary>
        /// Причина вывода из оборота. Для рассылчика данное поле не актуально
        /// </summary>
        [JsonProperty("eliminationReason")]
        public string EliminationReason { get; set; }

        /// <summary>
        /// Текст ошибки
        /// </summary>
        [JsonProperty("error_message")]
        public string ResponseErrorMessage { get; set; }
    }
}
