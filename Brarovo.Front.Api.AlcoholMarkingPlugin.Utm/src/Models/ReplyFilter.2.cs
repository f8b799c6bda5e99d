/*
 * Reply to a stamp query: a result text and the "bc" stamps it names, which become
 * MissingExciseStamps when the check fails.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Models
{
	[Serializable]
	[XmlRoot(ElementName = "ReplyFilter", Namespace = "http://fsrar.ru/WEGAIS/ReplyFilter")]
	public class ReplyFilter
	{
		[XmlElement(ElementName = "result")]
		public string Result { get; set; }

		[XmlElement(ElementName = "bc")]
		public List<string> ExciseStamps { get; set; }
	}
}
