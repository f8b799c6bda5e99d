using System;
using System.Xml.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results
{
	/// <summary>
	/// Deserialized from a 200 reply to a cheque post; the root element is "A".
	/// </summary>
	[Serializable]
	[XmlRoot("A")] // NOTE Для одинаковости с псевдокодом.
	public sealed class UtmOkResult : IUtmResult
	{
		/// <summary>
		/// Ссылка на XML созданного документа с присоединенной ЭП. 
		/// </summary>
		[XmlElement("url")]
		public string Url { get; set; }

		/// <summary>
		/// Электронная подпись xml.
		/// </summary>
		[XmlElement("sign")]
		public string Sign { get; set; }

		/// <summary>
		/// Версия XML
		/// </summary>
		[XmlElement("ver")]
		public string Version { get; set; }
	}
}
