/*
 * Checks MainTerminalConfigService's file handling in a temporary folder: defaults when no file
 * exists, a saved config read back by a fresh service, saving only when an update reports a
 * change, and refusing to overwrite a file it could not read. Services are built over the same
 * folder, so a second instance sees what the first one wrote.
 */
using System;
using System.IO;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Xunit;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    [Collection("Container")]
    public sealed class ConfigServiceTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "amp-configs-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One tuple per test instance, passed as the terminal argument of every save.
        /// </summary>
        private readonly (Guid, bool) terminal = (Guid.NewGuid(), true);

        public ConfigServiceTests()
        {
            // A log goes into the shared static container for this test; Dispose empties the
            // container again.
            ContainerService.Instance.Register<ILogAlcoholMarkingPlugin>(() => new RecordingLog()).AsSingleton();
        }

        public void Dispose()
        {
            ContainerService.Instance.Dispose();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        private MainTerminalConfigService NewService() => new MainTerminalConfigService(folder, new MainTerminalConfigServiceDependencies());

        [Fact]
        public void WithoutFileTheNewDefaultIsUsed_SavedConfigIsLoadedBack()
        {
            var service = NewService();

            var config = service.GetConfig();
            Assert.True(service.IsUsingDefaultInsteadOfFile());
            Assert.False(config.IsUseDraughtBeer);

            config.Inn = "7700000000";
            config.StorageDaysLimit = 45;
            service.SaveConfig(config, terminal);

            // A new service over the same folder has to read the file, so these values prove the
            // save reached disk.
            var loaded = NewService().GetConfig();
            Assert.Equal("7700000000", loaded.Inn);
            Assert.Equal(45, loaded.StorageDaysLimit);
            Assert.False(service.IsUsingDefaultInsteadOfFile());
        }

        [Fact]
        public void TryUpdateConfigSavesOnlyWhenTheUpdateChangedSomething()
        {
            var service = NewService();

            // The update changes Inn in memory but returns false, so nothing is saved and the
            // config file is never created.
            Assert.False(service.TryUpdateConfig(terminal, c => { c.Inn = "1"; return false; }));
            Assert.False(File.Exists(Path.Combine(folder, "AlcoholMarkingPluginConfig.xml")));

            Assert.True(service.TryUpdateConfig(terminal, c => { c.Inn = "2"; return true; }));
            Assert.Equal("2", service.GetConfig().Inn);
        }

        [Fact]
        public void UnreadableFileGivesDefaultsAndIsNotOverwritten()
        {
            Directory.CreateDirectory(folder);
            // Truncated XML that cannot be parsed: the service falls back to defaults and then
            // refuses to save, so the broken file is kept and not replaced.
            File.WriteAllText(Path.Combine(folder, "AlcoholMarkingPluginConfig.xml"), "<Config><Inn>");
            var service = NewService();

            var config = service.GetConfig();

            Assert.True(service.IsUsingDefaultInsteadOfFile());
            Assert.Throws<ConfigException>(() => service.SaveConfig(config, terminal));
        }
    }
}
