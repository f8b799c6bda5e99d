/*
 * Implements the config service by passing each call through
 * ExternalOperationsCallerHelper.Execute, where CallOk sends the operation under the method's own
 * name: GetConfig reads back a Config and SaveConfig sends the given one.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers
{
    public class ConfigExternalOperationsCaller : IConfigService
    {
        public Config GetConfig()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
            {
                // The read takes no input, so an empty byte array serves as the request payload.
                return ExternalOperationsCallerHelper.CallOk<byte[], Config>(nameof(GetConfig), Array.Empty<byte>());
            });
        }

        public void SaveConfig(Config config)
        {
            ExternalOperationsCallerHelper.Execute(() =>
            {
                ExternalOperationsCallerHelper.CallOk(nameof(SaveConfig), config);
            });
        }
    }
}
