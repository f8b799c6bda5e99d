/*
 * Failure result parsed from an A element holding error and ver. The two XmlIgnore collections
 * start empty and never come from XML: the HTTP call service fills them from the response text,
 * listing stamps named in known errors and mapping stamps to a parsed balance volume.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results
{
    [Serializable]
    [XmlRoot("A")]
    public sealed class UtmExceptionResult : IUtmResult
    {
        [XmlElement("error")]
        public string Error { get; set; }
        
        [XmlElement("ver")]
        public string Version { get; set; }

        [XmlIgnore]
        public List<string> MissingExciseStamps { get; set; } = new List<string>();

        [XmlIgnore]
        public Dictionary<string, decimal> VolumeCorrectionStamps { get; set; } = new Dictionary<string, decimal>();
    }
}
