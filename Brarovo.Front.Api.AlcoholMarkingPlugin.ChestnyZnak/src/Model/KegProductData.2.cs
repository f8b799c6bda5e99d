/*
 * Product entry carrying a single cis code.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
	internal class KegProductData
	{
		[JsonProperty("cis")]
		public string CommodityMark { get; set; }
	}
}
