/*
 * Success result parsed from an A element with url, sign and ver after a cheque post. A passed
 * stamp check also returns a bare instance with every field null.
 */
using System;
using System.Xml.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results
{
    [Serializable]
    [XmlRoot("A")]
    public sealed class UtmOkResult : IUtmResult
    {
        [XmlElement("url")]
        public string Url { get; set; }
        
        [XmlElement("sign")]
        public string Sign { get; set; }
        
        [XmlElement("ver")]
        public string Version { get; set; }
    }
}
