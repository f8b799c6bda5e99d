/*
 * Body of a UTM envelope. It holds a cheque, a stamp query or a stamp reply. Properties left null
 * produce no element when serialized.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Models
{
	[Serializable]
	[XmlRoot(ElementName = "Document", Namespace = "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01")]
	public sealed class Document
	{
		[XmlElement(ElementName = "ChequeV4")]
		public ChequeV4 Cheque { get; set; }

		[XmlElement(ElementName = "QueryFilter")]
		public QueryFilter QueryFilter { get; set; }

		[XmlElement(ElementName = "ReplyFilter")]
		public ReplyFilter ReplyFilter { get; set; }
	}
}
