/*
 * Cheque header: Date and Kassa as text, shift and cheque number as integers, and Type as text.
 * The cheque builder writes Date in the sortable "s" pattern and sets Type to the sale or refund
 * string.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Models
{
    [Serializable]
    [XmlRoot(ElementName = "Header", Namespace = "http://fsrar.ru/WEGAIS/ChequeV4")]
    public sealed class ChequeV4Header
    {
        [XmlElement(ElementName = "Date")]
        public string Date { get; set; }

        [XmlElement(ElementName = "Kassa")]
        public string Kassa { get; set; }

        [XmlElement(ElementName = "Shift")]
        public int Shift { get; set; }

        [XmlElement(ElementName = "Number")]
        public int Number { get; set; }

        [XmlElement(ElementName = "Type")]
        public string Type { get; set; }
    }
}
