using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// Hands out the one config a test sets up; saving replaces it.
    /// </summary>
    public sealed class FixedConfigService : IConfigService
    {
        private Config config;

        public FixedConfigService(Config config)
        {
            this.config = config;
        }

        public Config GetConfig() => config;

        public void SaveConfig(Config config, (Guid, bool) terminal, bool checkConfigState = true) => this.config = config;

        public bool IsUsingDefaultInsteadOfFile() => false;
    }
}
