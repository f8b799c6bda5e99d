using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results
{
	/// <summary>
	/// XmlIgnore keeps the two collections out of deserialization, so they stay non-null and can be
	/// filled after parsing.
	/// </summary>
	[Serializable]
	[XmlRoot("A")] // NOTE Для одинаковости с псевдокодом.
	public sealed class UtmExceptionResult : IUtmResult
	{
		/// <summary>
		/// Stamps the module named in its error text, or from a failed availability reply.
		/// </summary>
		[XmlIgnore]
		public List<string> MissingExciseStamps { get; set; } = new List<string>();

		/// <summary>
		/// Maps each barcode to the volume parsed from a volume-balance error; keys must be unique.
		/// </summary>
		[XmlIgnore]
		public Dictionary<string, decimal> VolumeCorrectionStamps { get; set; } = new Dictionary<string, decimal>();

		/// <summary>
		/// Ссылка на XML содержащую информацию об ошибке.
		/// </summary>
		[XmlElement("error")]
		public string Error { get; set; }

		/// <summary>
		/// Версия XML
		/// </summary>
		[XmlElement("ver")]
		public string Version { get; set; }
	}
}
