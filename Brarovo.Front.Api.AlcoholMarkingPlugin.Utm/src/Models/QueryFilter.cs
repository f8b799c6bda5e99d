/*
 * Stamp-check request body: each excise stamp becomes a repeated bc element in its own namespace,
 * while the QueryFilter element itself declares none.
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
        [XmlElement(ElementName="bc", Namespace = "http://fsrar.ru/WEGAIS/QueryFilter")]
        public List<string> ExciseStamp { get; set; }
    }
}
