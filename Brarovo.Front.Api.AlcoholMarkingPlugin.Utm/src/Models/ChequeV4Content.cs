/*
 * Cheque body: an optional single Bottle and a list of Catering items, each written as its own
 * repeated Catering element with no wrapping list element.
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
