using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
    /// <summary>
    /// Request body for creating a document. Type is written as the enum member name through
    /// StringEnumConverter. DocumentFormat is "MANUAL" unless it is set otherwise. DocumentBody is
    /// expected to already be Base64, because nothing here encodes it. Signature and SignatureExt
    /// are sent as given.
    /// </summary>
    internal sealed class CreateDocument
    {
        /// <summary>
        /// Base64Encoded string of document (json)
        /// </summary>
        [JsonProperty("product_document")]
        public string DocumentBody { get; set; }

        /// <summary>
        /// Электронная подпись (в кодировке Base64), выработанная в соответствии с ГОСТ Р 34.10-2001 или ГОСТ Р 34.10-2012 (TLS). Обязательно при использовании ключа ЭП Заказчика
        /// </summary>
        [JsonProperty("signature")]
        public string Signature { get; set; }

        /// <summary>
        /// Предоставляется только для УКЭП, предоставленной ОФД «Такском»: Электронная подпись (в кодировке Base64), выработанная в соответствии с ГОСТ Р 34.10-2012 (CAdES) отделенная (Detached) подпись, включая сертификат подписчика и сертификат УЦ, с атрибутами подписанта. Обязательно при использовании УКЭП ОФД
        /// </summary>
        [JsonProperty("signExt")]
        public string SignatureExt { get; set; }

        /// <summary>
        /// Тип документа. Образец заполнения - SET_OWNER
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DocumentType Type { get; set; }

        /// <summary>
        /// Формат документа. Допустимые значения – MANUAL (для XML), CSV, FIXED_RECORD (для электронного документа в формате EDI - фиксированной записи)
        /// </summary>
        [JsonProperty("document_format")]
        public string DocumentFormat { get; set; } = "MANUAL";
    }
}
