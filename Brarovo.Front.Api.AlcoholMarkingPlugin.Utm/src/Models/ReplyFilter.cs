/*
 * Stamp-check reply: a result text, which the exchange manager compares with its pass string, and
 * the bc stamps it lists, reported as missing on failure.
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
