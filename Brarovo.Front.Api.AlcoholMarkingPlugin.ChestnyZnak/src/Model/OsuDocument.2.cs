/*
 * JSON body for an OSU receipt document. Action, document type and custom name are fixed read-only
 * values that are always serialized. The caller supplies INN, number, dates and products. Both
 * dates are written as yyyy-MM-dd through DateTimeConverter.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Converters;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
    internal sealed class OsuDocument
	{
		[JsonProperty("inn")]
		public string Inn { get; set; }
		/// <summary>
		/// Getter-only, yet Newtonsoft still serializes it, so every OsuDocument sends
		/// "PRODUCTION_USE".
		/// </summary>
		[JsonProperty("action")]
		public string Action { get { return "PRODUCTION_USE"; } }
		[JsonProperty("action_date")]
		[JsonConverter(typeof(DateTimeConverter), "yyyy-MM-dd")]
		public DateTime RequestDate { get; set; }
		[JsonProperty("document_type")]
		public string PrimaryDocumentType { get { return "OTHER"; } }
		[JsonProperty("primary_document_custom_name")]
		public string PrimaryDocumentName { get { return "Кассовый чек"; } }
		[JsonProperty("document_number")]
		public string PrimaryDocumentNumber { get; set; }
		[JsonProperty("document_date")]
		[JsonConverter(typeof(DateTimeConverter), "yyyy-MM-dd")]
		public DateTime PrimaryDocumentDate { get; set; }
		/// <summary>
		/// The JSON key is "products" although the property is named PrimaryDocuments.
		/// </summary>
		[JsonProperty("products")]
		public List<ChequeProductData> PrimaryDocuments { get; set; }
	}
}
