/*
 * Excise stamp query body: each list item becomes one "bc" element in the QueryFilter namespace.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Models
{
	[Serializable]
	[XmlRoot(ElementName = "QueryFilter")]
	public class QueryFilter
	{
		[XmlElement(ElementName = "bc", Namespace = "http://fsrar.ru/WEGAIS/QueryFilter")]
		public List<string> ExciseStamp { get; set; }
	}
}
