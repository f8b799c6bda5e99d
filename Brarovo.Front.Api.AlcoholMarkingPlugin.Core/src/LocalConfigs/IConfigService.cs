using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs
{
    public interface IConfigService
    {
        /// <summary>
        /// Returns the stored config; SaveConfig writes it back.
        /// </summary>
        Config GetConfig();
        
        void SaveConfig(Config config, (Guid id, bool isMain) terminal, bool checkConfigState = true);

        /// <summary>
        /// True while the config file could not be read and default settings are in effect.
        /// </summary>
        bool IsUsingDefaultInsteadOfFile();
    }
}
