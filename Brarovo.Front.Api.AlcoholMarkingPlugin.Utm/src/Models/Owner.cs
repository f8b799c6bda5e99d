/*
 * Owner element carrying the sender's FSRAR_ID, which the builders copy from configuration or take
 * from the caller.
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
