/*
 * Root of a ChequeV4 cheque: an integer Identity, which the cheque builder takes from the order
 * number, followed by the Header and Content elements.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Models
{
    [Serializable]
    [XmlRoot(ElementName = "ChequeV4", Namespace = "http://fsrar.ru/WEGAIS/ChequeV4")]
    public sealed class ChequeV4
    {
        [XmlElement(ElementName = "Identity")]
        public int Identity { get; set; }

        [XmlElement(ElementName = "Header")]
        public ChequeV4Header Header { get; set; }

        [XmlElement(ElementName = "Content")]
        public ChequeV4Content Content { get; set; }
    }
}
