/*
 * Holds the cheque's lines: an optional single Bottle element, and one Catering element per list
 * item, with no wrapping element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Models
{
	[Serializable]
	[XmlRoot(ElementName = "Content", Namespace = "http://fsrar.ru/WEGAIS/ChequeV4")]
	public sealed class ChequeV4Content
	{
		[XmlElement(ElementName = "Bottle")]
		public Bottle Bottle { get; set; }

		[XmlElement(ElementName = "Catering")] 
		public List<Catering> Caterings { get; set; }
	}
}
