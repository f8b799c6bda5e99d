/*
 * Implements the config service by forwarding each read and write to an external operation rather
 * than reading a local file. GetConfig and SaveConfig each run a CallOk call, keyed by the
 * method's own name, inside ExternalOperationsCallerHelper.Execute, which receives the lazily
 * created logger and isNotifyUser false.
 */
using System;
using System.Reactive.Subjects;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts;
using Brarovo.Front.Api.Data.Common;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers
{
    public class ConfigExternalOperationsCaller : IConfigService
    {
        private readonly IConfigExternalOperationsCallerDependencies deps;

        public ConfigExternalOperationsCaller(IConfigExternalOperationsCallerDependencies deps)
        {
            // A null dependency set fails at construction instead of at the first call, when
            // deps.Log would be read.
            this.deps = deps ?? throw new ArgumentNullException(nameof(deps));
        }

        public Config GetConfig()
        {
            // The external GetConfig operation takes no input, so an empty byte array is sent as
            // the request payload.
            return ExternalOperationsCallerHelper.Execute(
                () => ExternalOperationsCallerHelper.CallOk<byte[], Config>(
                    nameof(GetConfig),
                    Array.Empty<byte>()),
                deps.Log.Value,
                nameof(GetConfig),
                isNotifyUser: false);
        }

        public void SaveConfig(Config config, (Guid id, bool isMain) terminal, bool checkConfigState = true)
        {
            ExternalOperationsCallerHelper.Execute(
                () =>
                {
                    // The terminal tuple is repacked into a TerminalDto so that it travels as a
                    // data contract member of the request.
                    var request = new SaveConfigRequest
                    {
                        Config = config,
                        Terminal = new TerminalDto
                        {
                            Id = terminal.id,
                            IsMain = terminal.isMain
                        },
                        CheckConfigState = checkConfigState
                    };

                    ExternalOperationsCallerHelper.CallOk(nameof(SaveConfig), request);
                },
                deps.Log.Value,
                nameof(SaveConfig),
                isNotifyUser: false);
        }

        /// <summary>
        /// Always false, because the config comes from the external operation and never from a
        /// default or a file.
        /// </summary>
        public bool IsUsingDefaultInsteadOfFile() => false;
    }
}
