/*
 * XML model of one bottle entry in the ChequeV4 namespace: excise barcode, EAN and price, each
 * written as an element of the same name.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Models
{
	[Serializable]
	[XmlRoot(ElementName = "Bottle", Namespace = "http://fsrar.ru/WEGAIS/ChequeV4")]
	public sealed class Bottle
	{
		[XmlElement(ElementName = "Barcode")]
		public string Barcode { get; set; }

		[XmlElement(ElementName = "EAN")]
		public string Ean { get; set; }

		[XmlElement(ElementName = "Price")] 
		public decimal Price { get; set; }
	}
}
