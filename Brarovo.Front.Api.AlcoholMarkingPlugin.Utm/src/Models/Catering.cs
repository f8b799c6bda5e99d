/*
 * XML shape of one catering line in cheque content: barcode, EAN, price and volume. The cheque
 * builder adds one per product, and error handling looks for Barcode in response text.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Models
{
    [Serializable]
    [XmlRoot(ElementName = "Catering", Namespace = "http://fsrar.ru/WEGAIS/ChequeV4")]
    public sealed class Catering
    {
        [XmlElement(ElementName = "Barcode")]
        public string Barcode { get; set; }
        
        [XmlElement(ElementName = "EAN")]
        public string Ean { get; set; }

        [XmlElement(ElementName = "Price")]
        public decimal Price { get; set; }

        [XmlElement(ElementName = "Volume")]
        public decimal Volume { get; set; }
    }
}
