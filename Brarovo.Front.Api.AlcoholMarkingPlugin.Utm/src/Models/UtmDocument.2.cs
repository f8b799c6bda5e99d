/*
 * Outer "Documents" envelope sent to UTM, pairing the Owner with one Document; both request
 * builders produce it.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Models
{
	[Serializable]
	[XmlRoot(ElementName = "Documents", Namespace = "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01")]
	public sealed class UtmDocument
	{
		[XmlElement(ElementName = "Owner")] 
		public Owner Owner { get; set; }

		[XmlElement(ElementName = "Document")] 
		public Document Document { get; set; }
	}
}
