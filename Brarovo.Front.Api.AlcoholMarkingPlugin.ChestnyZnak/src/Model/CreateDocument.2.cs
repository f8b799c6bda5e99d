/*
 * JSON body for document creation. It pairs the document text with its signature, type and format.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Converters;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
	internal sealed class CreateDocument
	{
		[JsonProperty("product_document")]
		public string DocumentBody { get; set; }
		[JsonProperty("signature")]
		public string Signature { get; set; }
		[JsonProperty("signExt")]
		public string SignatureExt { get; set; }
		/// <summary>
		/// StringEnumConverter writes the EnumMember value, so OsuDocument is sent as
		/// "LK_GTIN_RECEIPT".
		/// </summary>
		[JsonProperty("type")]
		[JsonConverter(typeof(StringEnumConverter))]
		public DocumentType Type { get; set; }
		[JsonProperty("document_format")]
		public string DocumentFormat { get; set; } = "MANUAL";
	}
}
