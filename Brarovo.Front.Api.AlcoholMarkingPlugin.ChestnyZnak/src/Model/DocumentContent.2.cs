/*
 * JSON model of a document as returned for content requests. It holds identification, dates,
 * sender details, status, body, product groups and several error collections. It is filled by
 * Newtonsoft deserialization, and the property names follow the JSON keys in the attributes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Converters;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
	internal sealed class DocumentContent
	{
		[JsonProperty("number")]
		public string Number { get; set; }
		/// <summary>
		/// Both date fields read and write through DateTimeConverter with this exact pattern, so a
		/// change here alters parsing of every response.
		/// </summary>
		[JsonProperty("docDate")]
		[JsonConverter(typeof(DateTimeConverter), "yyyy-MM-ddTHH:mm:ss.SSS’Z")]
		public DateTime Date { get; set; }
		[JsonProperty("receivedAt")]
		[JsonConverter(typeof(DateTimeConverter), "yyyy-MM-ddTHH:mm:ss.SSS’Z")]
		public DateTime ReceivedDate { get; set; }
		/// <summary>
		/// Unlike Status there is no StringEnumConverter here, so on output Newtonsoft writes this
		/// enum as its number.
		/// </summary>
		[JsonProperty("type")]
		public DocumentType Type { get; set; }
		/// <summary>
		/// StringEnumConverter matches the EnumMember strings, e.g. "CHECKED_NOT_OK" becomes
		/// CheckedNotOk.
		/// </summary>
		[JsonProperty("status")]
		[JsonConverter(typeof(StringEnumConverter))]
		public DocumentStatus Status { get; set; }
		[JsonProperty("senderInn")]
		public string SenderInn { get; set; }
		[JsonProperty("senderName")]
		public string SenderName { get; set; }
		/// <summary>
		/// Typed as object, so the body keeps whatever shape Newtonsoft builds from the JSON.
		/// </summary>
		[JsonProperty("body")]
		public object Body { get; set; }
		[JsonProperty("content")]
		public string Content { get; set; }
		/// <summary>
		/// Errors, DocErrors and CommonErrors are separate keys; any of them stays null when the
		/// response omits it.
		/// </summary>
		[JsonProperty("errors")]
		public List<string> Errors { get; set; }
		[JsonProperty("docErrors")]
		public List<string> DocErrors { get; set; }
		[JsonProperty("commonErrors")]
		public List<DocumentExceptionResult> CommonErrors { get; set; }		
		[JsonProperty("productGroup")]
		public List<string> ProductGroup { get;set; }
		[JsonProperty("productGroupId")]
		public List<int> ProductGroupId { get;set; }
		[JsonProperty("eliminationReason")]
		public string EliminationReason { get; set; }
		/// <summary>
		/// Read from the snake_case key error_message, unlike the camelCase keys above.
		/// </summary>
		[JsonProperty("error_message")]
		public string ResponseErrorMessage { get; set; }
	}
}
