/*
 * XML-serializable config entry naming a group of HS codes; the group name is written as an
 * attribute and each code as a repeated element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs.HsCodeConfigModels
{
    [Serializable]
    public class HsCodeGroupConfigModel
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor.
        /// </summary>
        public HsCodeGroupConfigModel()
        {
        }

        public HsCodeGroupConfigModel(string hsCodeGroupName, List<string> hsCodes)
        {
            HsCodeGroupName = hsCodeGroupName;
            HsCodes = hsCodes;
        }

        [XmlAttribute]
        public string HsCodeGroupName { get; set; }

        [XmlElement]
        public List<string> HsCodes { get; set; }
    }
}
