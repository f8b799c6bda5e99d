/*
 * Names the sender of a UTM envelope through its FSRAR_ID element, filled from configuration.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Models
{
	[Serializable]
	[XmlRoot(ElementName = "Owner", Namespace = "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01")]
	public sealed class Owner
   {
		[XmlElement(ElementName = "FSRAR_ID")]
		public string FsrarId { get; set; }
   }
}
