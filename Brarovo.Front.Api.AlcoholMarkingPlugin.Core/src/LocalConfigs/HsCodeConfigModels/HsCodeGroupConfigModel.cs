/*
 * XML-serializable model naming a group of HS codes; the parameterless constructor lets
 * XmlSerializer create it, leaving both properties null until set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs.HsCodeConfigModels
{
    [Serializable]
    public class HsCodeGroupConfigModel
    {
        public HsCodeGroupConfigModel()
        {
        }

        public HsCodeGroupConfigModel(string hsCodeGroupName, List<string> hsCodes)
        {
            HsCodeGroupName = hsCodeGroupName;
            HsCodes = hsCodes;
        }

        /// <summary>
        /// The name is written as an attribute, and each code as a repeated HsCodes element with no
        /// wrapping element.
        /// </summary>
        [XmlAttribute]
        public string HsCodeGroupName { get; set; }
        [XmlElement]
        public List<string> HsCodes { get; set; }
    }
}
