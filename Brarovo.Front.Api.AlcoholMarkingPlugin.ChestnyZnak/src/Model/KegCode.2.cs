/*
 * One keg code entry, with dates written as yyyy-MM-dd through DateTimeConverter.
 */
using System;
using Newtonsoft.Json;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Converters;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
	internal sealed class KegCode
	{
		[JsonProperty("cis")]
		public string Cis { get; set; }

		[JsonProperty("connectDate")]
		[JsonConverter(typeof(DateTimeConverter),"yyyy-MM-dd")]
		public DateTime ConnectDate { get; set; }

		/// <summary>
		/// Nullable, so an absent expiration date stays null.
		/// </summary>
		[JsonProperty("expirationDate")]
		[JsonConverter(typeof(DateTimeConverter), "yyyy-MM-dd")]
		public DateTime? ExpirationDate { get; set; }
	}
}
