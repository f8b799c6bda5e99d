/*
 * Loads and stores the plugin config as an XML file, running every read and write under one
 * instance lock. GetConfig records whether the last read fell back to defaults, and SaveConfig
 * checks that flag so it does not replace a file that exists but failed to parse.
 * TryUpdateConfigLocked chains a read, a caller's edit and a save under the same lock, so no other
 * save can run in between. C# locks are reentrant, so the nested locks in GetConfig and SaveConfig
 * do not block that call.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs
{
    /// <summary>
    /// The main terminal's config, kept as an XML file in the configs folder. Every read loads the
    /// file and normalizes it, so callers get their own copy. When the file is missing or cannot be
    /// read, a default config is returned and IsUsingDefaultInsteadOfFile is true until the file is
    /// read or written.
    /// </summary>
    public class MainTerminalConfigService : IConfigService
    {
        internal const string ConfigFileName = "AlcoholMarkingPluginConfig.xml";

        /// <summary>
        /// One serializer for the Config type, shared by every instance of the service.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Config));

        private readonly object sync = new object();
        private readonly string configPath;
        private readonly IMainTerminalConfigServiceDependencies deps;
        /// <summary>
        /// Set by every read and every successful save. True means the last read returned a default
        /// config instead of the file's contents.
        /// </summary>
        private bool isUsingDefault;

        public MainTerminalConfigService(string configsDir, IMainTerminalConfigServiceDependencies deps)
        {
            this.deps = deps ?? throw new ArgumentNullException(nameof(deps));
            configPath = Path.Combine(configsDir, ConfigFileName);
        }

        public Config GetConfig()
        {
            lock (sync)
            {
                if (!File.Exists(configPath))
                {
                    isUsingDefault = true;
                    // No file yet counts as using the default, but SaveConfig only refuses when a
                    // file exists, so the first save is still allowed.
                    return new Config(isConfigNew: true);
                }

                try
                {
                    Config config;
                    using (var stream = File.OpenRead(configPath))
                    {
                        config = (Config)Serializer.Deserialize(stream);
                    }

                    // Normalize yields a description of each value it corrected, and each is
                    // logged as a warning. The corrected config is returned to the caller but not
                    // written back to the file.
                    foreach (var change in config.Normalize())
                        deps.Log.Value.Warn(change);

                    isUsingDefault = false;
                    return config;
                }
                catch (Exception ex)
                {
                    deps.Log.Value.Error($"Could not read the config file {configPath}, default settings are used.", ex);
                    isUsingDefault = true;
                    // The unreadable file stays on disk. With the flag set, a checked save refuses
                    // to replace it until a read succeeds or an unchecked save is made.
                    return new Config();
                }
            }
        }

        /// <summary>
        /// With checkConfigState, a config file that exists but could not be read is not
        /// overwritten.
        /// </summary>
        public void SaveConfig(Config config, (Guid id, bool isMain) terminal, bool checkConfigState = true)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            lock (sync)
            {
                if (checkConfigState && isUsingDefault && File.Exists(configPath))
                    throw new ConfigException($"The config file {configPath} was not read, so it is not overwritten.");

                Directory.CreateDirectory(Path.GetDirectoryName(configPath));
                // The config is written to a sibling temp file first, so a failing serialize
                // leaves the existing config file as it was. File.Create overwrites a temp file
                // left over from an earlier run.
                var tempPath = configPath + ".tmp";
                using (var stream = File.Create(tempPath))
                {
                    Serializer.Serialize(stream, config);
                }

                // File.Move does not overwrite an existing target, so the old file is deleted
                // first. Between the delete and the move, only the temp file holds the config.
                if (File.Exists(configPath))
                    File.Delete(configPath);
                File.Move(tempPath, configPath);
                isUsingDefault = false;
                deps.Log.Value.Info($"Config saved by terminal {terminal.id} (main: {terminal.isMain}).");
            }
        }

        public bool IsUsingDefaultInsteadOfFile()
        {
            lock (sync)
            {
                return isUsingDefault;
            }
        }

        /// <summary>
        /// Reads, edits and saves under one lock. apply edits the config in place and returns
        /// whether it changed anything; false skips the save and returns false. Errors from
        /// SaveConfig, including the refusal for an unread file when checkConfigState is set, reach
        /// the caller.
        /// </summary>
        internal bool TryUpdateConfigLocked((Guid TerminalId, bool IgnoreTerminalValue) terminal, Func<Config, bool> apply, bool checkConfigState, bool logOnUnchanged = true)
        {
            lock (sync)
            {
                var config = GetConfig();
                if (!apply(config))
                {
                    if (logOnUnchanged)
                        deps.Log.Value.Info("Config update made no change, nothing saved.");
                    return false;
                }

                SaveConfig(config, terminal, checkConfigState);
                return true;
            }
        }
    }
}
