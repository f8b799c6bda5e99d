/*
 * JSON body for a withdrawal document. Unlike OsuDocument, action and primary document fields are
 * settable, and products are keg cis codes. It also adds KPP and FIAS identifiers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Converters;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
    internal sealed class WithdrawalDocument
    {
	    [JsonProperty("inn")]
	    public string Inn { get; set; }

	    [JsonProperty("action")]
	    public string Action { get; set; }

	    [JsonProperty("action_date")]
	    [JsonConverter(typeof(DateTimeConverter), "yyyy-MM-dd")]
	    public DateTime RequestDate { get; set; }

	    [JsonProperty("document_type")]
		public string PrimaryDocumentType { get; set; }

	    [JsonProperty("primary_document_custom_name")]
		public string PrimaryDocumentName { get; set; }

	    [JsonProperty("document_number")]
	    public string PrimaryDocumentNumber { get; set; }

	    /// <summary>
	    /// Nullable here, unlike OsuDocument, so the caller can leave the primary document date
	    /// unset.
	    /// </summary>
	    [JsonProperty("document_date")]
	    [JsonConverter(typeof(DateTimeConverter), "yyyy-MM-dd")]
	    public DateTime? PrimaryDocumentDate { get; set; }

	    [JsonProperty("products")]
	    public List<KegProductData> Products { get; set; }

	    [JsonProperty("kpp")]
		public string Kpp { get; set; }

	    [JsonProperty("fias_id")]
		public string FiasId { get; set; }
	}
}
