using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs
{
    public interface IConfigService
    {
        /// <summary>
        /// Returns the stored config; SaveConfig writes it back.
        /// </summary>
        Config GetConfig();
        
        void SaveConfig(Config config);
    }
}
