/*
 * Same Documents envelope shape as UtmDocument, read from a 200 reply to a stamp query and
 * returned as an IUtmResult.
 */
using System;
using System.Xml.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Models;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results
{
	[Serializable]
	[XmlRoot(ElementName = "Documents", Namespace = "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01")]
	public class UtmQueryFilterResult : IUtmResult
	{
		[XmlElement(ElementName = "Owner")] 
		public Owner Owner { get; set; }

		[XmlElement(ElementName = "Document")]
		public Document Document { get; set; }
	}
}
