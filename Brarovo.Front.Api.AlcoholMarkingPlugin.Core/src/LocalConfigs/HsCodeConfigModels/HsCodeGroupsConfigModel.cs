using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs.HsCodeConfigModels
{
    /// <summary>
    /// Binds HS code prefixes to the marking service's product groups (the group name is the
    /// service's group code, e.g. "water").
    /// </summary>
    [Serializable]
    public class HsCodeGroupsConfigModel
    {
        /// <summary>
        /// Sweetened and flavoured waters (2202) belong to soft drinks, not to packed water.
        /// </summary>
        private static readonly string[] DeprecatedPackedWaterOsuHsCodes = { "2202" };

        [XmlElement("HsCodeGroup")]
        public List<HsCodeGroupConfigModel> HsCodeGroups { get; set; } = new List<HsCodeGroupConfigModel>();

        public static HsCodeGroupsConfigModel CreateDefaultObject()
        {
            return new HsCodeGroupsConfigModel
            {
                HsCodeGroups =
                {
                    new HsCodeGroupConfigModel(ProductGroup.Water.GetChestnyZnakString(), new List<string> { "2201" }),
                    new HsCodeGroupConfigModel(ProductGroup.Milk.GetChestnyZnakString(), new List<string> { "0401", "0402", "0403", "0404", "0405", "0406" }),
                    new HsCodeGroupConfigModel(ProductGroup.Beer.GetChestnyZnakString(), new List<string> { "2203" }),
                    new HsCodeGroupConfigModel(ProductGroup.NonAlcoholicBeer.GetChestnyZnakString(), new List<string> { "220291" }),
                    new HsCodeGroupConfigModel(ProductGroup.SoftDrinks.GetChestnyZnakString(), new List<string> { "2009", "2202" })
                }
            };
        }

        /// <summary>
        /// The group whose code is the longest prefix of the given HS code, or null.
        /// </summary>
        public string GetProductGroupByHsCode(string hsCode)
        {
            return HsCodeGroups
                .SelectMany(g => (g.HsCodes ?? new List<string>()).Select(code => (Group: g.HsCodeGroupName, Code: code)))
                .Where(x => !string.IsNullOrEmpty(x.Code) && hsCode.StartsWith(x.Code, StringComparison.Ordinal))
                .OrderByDescending(x => x.Code.Length)
                .Select(x => x.Group)
                .FirstOrDefault();
        }

        /// <summary>
        /// Removes the deprecated codes from the packed water group; true when any was removed.
        /// </summary>
        public bool IsDeprecatedPackedWaterOsuHsCodesRemovedFromInclude()
        {
            var water = ProductGroup.Water.GetChestnyZnakString();
            return HsCodeGroups
                .Where(g => g.HsCodeGroupName == water && g.HsCodes != null)
                .Sum(g => g.HsCodes.RemoveAll(code => DeprecatedPackedWaterOsuHsCodes.Contains(code))) > 0;
        }
    }
}
