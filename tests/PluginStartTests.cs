/*
 * Starts the real plug-in class in a host on fresh folders and checks what the start registers
 * with the host and what stopping removes. It covers a main terminal with a new or a prepared
 * config, and a secondary terminal that must reach the main one. Each test keeps its host in a
 * field so Dispose stops the plug-in even after a failed assertion, then clears the shared
 * container and the SQLite pools before deleting the folders. Because the start runs on its own
 * task, every check comes after a WaitFor on some sign that the start has finished.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Host;
using Xunit;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// The plug-in started by the host stand-in as the host starts it (new AlcoholMarkingPlugin()
    /// over PluginContext), on a temporary data and configs folder. It starts on a task of its own,
    /// so each test waits (bounded) for what the start leaves behind.
    /// </summary>
    [Collection("Container")]
    public sealed class PluginStartTests : IDisposable
    {
        /// <summary>
        /// One folder per test instance, so tests never read each other's database or config; each
        /// terminal gets its own data and configs subfolders under it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "amp-start-" + Guid.NewGuid().ToString("N"));
        private readonly Terminal main = new Terminal("Bar");
        private readonly Terminal secondary = new Terminal("Hall");
        private readonly TerminalsGroup group;
        private TerminalHost host;

        public PluginStartTests() => group = new TerminalsGroup("Cafe", main, secondary);

        public void Dispose()
        {
            host?.StopPlugin();
            // The container is one shared instance, which is why these tests sit in the
            // "Container" collection and never run alongside the other hosted tests.
            ContainerService.Instance.Dispose();
            // Pooled connections would keep the database file open and the folder could not be
            // deleted; a delete that still fails with IOException is ignored.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        private TerminalHost Host(Terminal terminal) =>
            new TerminalHost(terminal, group, Path.Combine(folder, terminal.Name, "data"), Path.Combine(folder, terminal.Name, "configs")) { Users = { new User("Admin", "1111") } };

        private static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 100 ms until the condition holds or the limit passes. The final Assert
            // evaluates it again, so a timeout fails the test instead of hanging it.
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(seconds))
                Thread.Sleep(100);
            Assert.True(condition());
        }

        [Fact]
        public void MainTerminalOnEmptyFolders_CreatesDbAndConfigAndRegistersMenuButtonChequeProcessorAndAllExternalOperations_DisposeRemovesThem()
        {
            host = Host(main);
            host.StartPlugin<AlcoholMarkingPlugin>();
            // The expected operations are every public static field of
            // ExternalPluginOperationNames, prefixed with the plug-in's name, so a newly added
            // operation name is expected here with no change to the test.
            var operations = typeof(ExternalPluginOperationNames).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(f => "AlcoholMarkingPlugin/" + f.GetValue(null)).ToList();
            // The registration count is the sign that the start is done; the other assertions
            // would race the start task without it.
            WaitFor(() => host.ExternalOperations.Count == operations.Count);

            Assert.True(File.Exists(Path.Combine(host.DataFolder, "AlcoholMarkingPluginStorage.db")));
            Assert.True(File.Exists(Path.Combine(host.ConfigsFolder, "AlcoholMarkingPluginConfig.xml")));
            Assert.Equal(new[] { UIResources.AlcoholMarkingPluginSettings }, host.PluginMenuButtons);
            // A new config has draught beer and strong alcohol off, so the order screen gets no button.
            Assert.Empty(host.OrderEditScreenButtons);
            Assert.IsType<ChequeTaskProcessor>(Assert.Single(host.ChequeTaskProcessors));
            Assert.Equal(operations.OrderBy(o => o), host.ExternalOperations.OrderBy(o => o));
            Assert.DoesNotContain(host.Log.Lines, l => l.Contains(" ERROR "));

            host.StopPlugin();
            Assert.Empty(host.PluginMenuButtons);
            Assert.Empty(host.ChequeTaskProcessors);
            Assert.Empty(host.ExternalOperations);
        }

        [Fact]
        public void MainTerminalWithDraughtBeerAndStrongAlcoholOn_RegistersBothOrderScreenButtons_DisposeRemovesThem()
        {
            host = Host(main);
            Directory.CreateDirectory(host.ConfigsFolder);
            using (var file = File.Create(Path.Combine(host.ConfigsFolder, "AlcoholMarkingPluginConfig.xml")))
                new XmlSerializer(typeof(Config)).Serialize(file, new Config { IsUseDraughtBeer = true, IsUseStrongAlcohol = true, UseVersionWithLoadTTK = true });

            host.StartPlugin<AlcoholMarkingPlugin>();
            // Any registered operation is enough here, since the button check needs no exact
            // count.
            WaitFor(() => host.ExternalOperations.Any());

            Assert.Equal(new[] { UIResources.ConnectKegToTap, UIResources.OpenForBottling }, host.OrderEditScreenButtons);
            host.StopPlugin();
            Assert.Empty(host.OrderEditScreenButtons);
        }

        [Fact]
        public void SecondaryTerminal_PingsTheMainTerminalUntilItAnswers_ThenInitializesOverItsConfig()
        {
            // The main terminal's side: its config served through the two config operations.
            var mainHost = Host(main);
            var config = new Config(true);
            // Only the main terminal's two config operations are served. GetConfig returns the
            // local config and SaveConfig replaces it, which lets the last assertion read what the
            // secondary terminal wrote.
            mainHost.RegisterExternalOperation<byte[], OperationResultDto<Config>>("AlcoholMarkingPlugin", "GetConfig", _ => OperationResultDto<Config>.Ok(config));
            mainHost.RegisterExternalOperation<SaveConfigRequest, OperationResultDto>("AlcoholMarkingPlugin", "SaveConfig", x =>
            {
                config = x.request.Config;
                return OperationResultDto.Ok();
            });
            var transport = new InProcessTransport();
            host = Host(secondary);
            host.Transport = transport;

            host.StartPlugin<AlcoholMarkingPlugin>();
            // The main host is not yet on the transport, so the first ping must fail and nothing
            // is registered.
            WaitFor(() => host.Log.Lines.Any(l => l.Contains("Error while ping main terminal")));
            Assert.Empty(host.PluginMenuButtons);
            transport.Add(mainHost);
            // The plug-in pings again 30 s after the failed ping; the volume check manager starts last.
            WaitFor(() => host.Log.Lines.Any(l => l.Contains("Alcohol volume check timer started")), 60);

            Assert.Contains(host.Log.Lines, l => l.Contains("Ping main terminal successful."));
            Assert.Equal(new[] { UIResources.AlcoholMarkingPluginSettings }, host.PluginMenuButtons);
            Assert.IsType<ChequeTaskProcessor>(Assert.Single(host.ChequeTaskProcessors));
            Assert.Empty(host.ExternalOperations);
            // The terminals were written into the main terminal's config through its SaveConfig.
            Assert.Equal(new[] { "Bar", "Hall" }, config.Terminals.Select(t => t.Name));
        }

        [Fact]
        public void SecondaryTerminal_DisposedWhileNoMainTerminalAnswers_EndsQuietly()
        {
            host = Host(secondary);
            host.Transport = new InProcessTransport();
            host.StartPlugin<AlcoholMarkingPlugin>();
            WaitFor(() => host.Log.Lines.Any(l => l.Contains("Error while ping main terminal")));

            host.StopPlugin();
            // Gives the start task time to notice the stop, so a log line or message raised after
            // it would show in the checks below.
            Thread.Sleep(1000);

            Assert.DoesNotContain(host.Log.Lines, l => l.Contains("Error while plugin initialization"));
            Assert.Empty(host.Messages);
            Assert.Empty(host.PluginMenuButtons);
            Assert.Empty(host.ChequeTaskProcessors);
        }
    }
}
