/*
 * Drives the plug-in's view models by their commands over a real storage and a real config service
 * in a temporary folder. The constructor fills the shared container in order: log and migrations
 * runner, then the storage registered under three database interfaces, then a config saved for
 * this terminal. After that come HostDouble objects for the host, the barcode helper,
 * notifications and the lock watcher, with answers keyed by member name, and the real strong
 * alcohol operations. It ends by seeding one strong alcohol menu item for gin. Tests read
 * PopupContent, the stored rows, the config on disk or host.Calls, and Dispose clears the
 * container, the SQLite pools and the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.AllowedDateTimeWeekSalesStrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Chooser;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Message;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.OpenForBottling;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.OpenForBottling;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings;
using Brarovo.Front.Api.Data.Organization;
using Xunit;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// The view models over the real storage (a temporary folder) and the real config service; the
    /// host and the barcode helper are HostDoubles. No window is shown: a test presses the commands
    /// the view binds.
    /// </summary>
    [Collection("Container")]
    public sealed class ViewModelTests : IDisposable
    {
        /// <summary>
        /// The barcode double accepts a stamp only by its length (68 or 150), and the host double
        /// recognises only this exact value, so both checks depend on it.
        /// </summary>
        private const string Stamp = "22N0000123456789012345678901234567890123456789012345678901234567890A";
        private readonly string folder = Path.Combine(Path.GetTempPath(), "amp-viewmodels-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// IsMain is true, which is what SaveConfig receives along with the terminal id.
        /// </summary>
        private readonly (Guid Id, bool IsMain) terminal = (Guid.NewGuid(), true);
        /// <summary>
        /// Used as both the raw product id and the menu item id of the seeded product, and returned
        /// by the host for the stamp.
        /// </summary>
        private readonly Guid gin = Guid.NewGuid();
        private readonly AlcoholMarkingPluginStorage storage;
        private readonly MainTerminalConfigService configService;
        /// <summary>
        /// Records every call into Calls and replies from Answers, keyed by member name.
        /// </summary>
        private readonly HostDouble<IPluginOperations> host = new HostDouble<IPluginOperations>();

        public ViewModelTests()
        {
            var container = ContainerService.Instance;
            container.Register<ILogAlcoholMarkingPlugin>(() => new RecordingLog()).AsSingleton();
            container.Register<MigrationsRunner>(() => new MigrationsRunner()).AsSingleton();
            container.Register<IViewModelInterfaceResolver>(() => new ViewModelInterfaceResolver()).AsSingleton();
            // Created after the log and migrations runner are registered, because opening the
            // storage runs the migrations.
            storage = new AlcoholMarkingPluginStorage(folder, new AlcoholMarkingPluginStorageDependencies());
            // One storage instance serves all three database interfaces, so rows written through
            // one are seen through the others.
            container.Register<IOpenForBottlingDbOperations>(() => storage).AsSingleton();
            container.Register<IInventarisationDraftDbOperations>(() => storage).AsSingleton();
            container.Register<ICommonDbOperations>(() => storage).AsSingleton();
            // The configs live under the test folder, so Dispose removes them too.
            configService = new MainTerminalConfigService(Path.Combine(folder, "configs"), new MainTerminalConfigServiceDependencies());
            var config = configService.GetConfig();
            config.FsrarId = "030000000001";
            config.UtmAddress = "http://127.0.0.1:1";
            config.IsShowProductsWithoutDishes = true;
            config.IsCheckExciseStampActivityInUtm = false;
            // Saved before the service is registered, so every view model reads these values.
            configService.SaveConfig(config, terminal);
            container.Register<IConfigService>(() => configService).AsSingleton();

            var settings = new HostDouble<IHostTerminalSettings>();
            // Property getters are answered under their accessor names, such as "get_Id".
            settings.Answers["get_Id"] = _ => terminal.Id;
            settings.Answers["get_IsMainTerminal"] = _ => true;
            host.Answers["GetHostTerminalSettings"] = _ => settings.Object;
            // EGAIS knows the stamp as a 700 ml bottle of gin.
            host.Answers["GetEgaisProductPackageVolumes"] = args => args.Length == 2 && (string)args[0] == Stamp
                ? new List<(Guid, int)> { (gin, 700) } : new List<(Guid, int)>();
            // The host double answers GetEgaisProductPackageVolumes with a 700 ml gin package only
            // for Stamp with two arguments; any other call gets an empty list.
            container.Register<IPluginOperations>(() => host.Object).AsSingleton();
            var barcodes = new HostDouble<IBarcodeHelper>();
            barcodes.Answers["IsExciseStampValid"] = args => ((string)args[0]).Length == 68 || ((string)args[0]).Length == 150;
            // An EAN must be all digits and 8, 12, 13 or 14 long, so "12345" fails both this check
            // and the stamp check.
            barcodes.Answers["IsEanValid"] = args => ((string)args[0]).All(char.IsDigit) && new[] { 8, 12, 13, 14 }.Contains(((string)args[0]).Length);
            container.Register<IBarcodeHelper>(() => barcodes.Object).AsSingleton();
            // These doubles have no answers; the tests only need the services to be present.
            container.Register<IPluginNotifications>(() => new HostDouble<IPluginNotifications>().Object).AsSingleton();
            container.Register<IInventarisationDraftLockWatcher>(() => new HostDouble<IInventarisationDraftLockWatcher>().Object).AsSingleton();
            container.Register<IStrongAlcoholDataOperations>(() => new StrongAlcoholDataOperations(new StrongAlcoholDataOperationsDependencies())).AsSingleton();

            storage.UpdateMenuItemProductInfos(new[]
            {
                new MenuItemProductInfoEntityItem
                {
                    // The seeded product is in use and typed as strong alcohol, and the
                    // open-for-bottling view model takes its name, "Gin", from here.
                    Id = Guid.NewGuid(), RawProductId = gin, RawProductName = "Gin", MenuItemId = gin, Volume = 0.04m, IsUse = true,
                    AlcoholProductType = AlcoholProductType.StrongAlcohol
                }
            });
        }

        public void Dispose()
        {
            ContainerService.Instance.Dispose();
            // Releases pooled connections so the database file can be deleted.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>The operations 004's PluginOperationsButtons maps, read from its source.</summary>
        private static HashSet<SettingsAndOperationsEnum> MappedOperations() => new HashSet<SettingsAndOperationsEnum>(
            Regex.Matches(File.ReadAllText(Path.Combine(StandInServer.Root, "Brarovo.Front.Api.AlcoholMarkingPlugin", "src", "PluginOperationsButtons.cs")),
                    @"\[SettingsAndOperationsEnum\.(\w+)\] =")
                .Cast<Match>().Select(m => (SettingsAndOperationsEnum)Enum.Parse(typeof(SettingsAndOperationsEnum), m.Groups[1].Value)));

        [Fact]
        public void EveryOperationOfTheSettingsPagesIsMappedAndClosesTheWindow()
        {
            // The set of operations the button map handles, parsed from its source file.
            var mapped = MappedOperations();
            // A null entry stands for the main operations page, which is visible without opening
            // any page.
            var pages = new[]
            {
                "WithdrawalSettingsCommand", "MarkSettingsCommand", "DraughtBeerSettingsCommand", "PackedBeerAlcoholSettingsCommand",
                "LightAlcoholSettingsCommand", "NomenclatureSettingsCommand", "StrongAlcoholOperationsCommand",
                "StrongAlcoholTimeSettingsCommand", "StrongAlcoholCommonSettingsCommand", null
            };
            var chosen = new List<SettingsAndOperationsEnum>();
            foreach (var page in pages)
            {
                // The probe only finds which command properties a page has; each command then runs
                // on a fresh view model.
                var probe = new PluginSettingsViewModel();
                var pageViewModel = page == null ? probe.MainOperationsViewModel : OpenPage(probe, page);
                foreach (var property in pageViewModel.GetType().GetProperties().Where(p => p.PropertyType == typeof(ICommand)))
                {
                    // Skips properties whose value is not a Command, leaving only the operation
                    // buttons.
                    if (!(property.GetValue(pageViewModel) is Command))
                        continue;
                    // A new view model per command keeps its chosen function and close count apart
                    // from the others.
                    var viewModel = new PluginSettingsViewModel();
                    var closed = 0;
                    viewModel.SetCloseBaseWindowAction(() => closed++);
                    var command = (ICommand)property.GetValue(page == null ? viewModel.MainOperationsViewModel : OpenPage(viewModel, page));
                    command.Execute(null);

                    // The failure message names the page and the command, for example
                    // "MarkSettingsCommand.X".
                    Assert.True(viewModel.FunctionToCallAfterCloseWindow.HasValue, $"{page}.{property.Name}");
                    Assert.Contains(viewModel.FunctionToCallAfterCloseWindow.Value, mapped);
                    // Each operation closes the settings window exactly once.
                    Assert.Equal(1, closed);
                    chosen.Add(viewModel.FunctionToCallAfterCloseWindow.Value);
                }
            }

            // 48 operation commands across all ten pages; adding or removing a button changes this
            // count.
            Assert.Equal(48, chosen.Count);
            Assert.Contains(SettingsAndOperationsEnum.OpenForBottling, chosen);
            Assert.Contains(SettingsAndOperationsEnum.SetChestnyZnakInn, chosen);
        }

        /// <summary>Opens a page by its command and returns it from the tab area it shows in.</summary>
        private static object OpenPage(PluginSettingsViewModel viewModel, string pageCommand)
        {
            ((ICommand)typeof(PluginSettingsViewModel).GetProperty(pageCommand).GetValue(viewModel)).Execute(null);
            // The prefixes are checked in order: StrongAlcohol, then Nomenclature, then Withdrawal
            // or Mark; DraughtBeer, PackedBeer and LightAlcohol fall through to the light alcohol
            // area.
            return pageCommand.StartsWith("StrongAlcohol") ? viewModel.StrongAlcoholViewModel
                : pageCommand.StartsWith("Nomenclature") ? viewModel.CommonSettingsViewModel
                : pageCommand.StartsWith("Withdrawal") || pageCommand.StartsWith("Mark") ? viewModel.MarkViewModel
                : viewModel.LightAlcoholViewModel;
        }

        [Fact]
        public void FlippingAFlagOnAPageSavesTheConfigAfterConfirmation()
        {
            var viewModel = new PluginSettingsViewModel();
            var page = (INomenclatureSettingsViewModel)viewModel.CommonSettingsViewModel;
            var wasAutoSync = configService.GetConfig().IsAutoSyncNomenclature;

            // The parameter names the flag first, followed by two semicolon-separated confirmation
            // names; the change waits behind a yes/no popup.
            page.ChangeSettingValueCommand.Execute("IsAutoSyncNomenclature;ConfirmationChangeIsAutoSyncNomenclature;ConfirmationChangeIsNotAutoSyncNomenclature");
            ((IYesNoMessageViewModel)viewModel.PopupContent).YesCommand.Execute(null);

            // Confirming closes the popup.
            Assert.Null(viewModel.PopupContent);
            // A new service over the same folder proves that the flipped flag was written to disk,
            // not only kept in memory.
            Assert.Equal(!wasAutoSync, new MainTerminalConfigService(Path.Combine(folder, "configs"), new MainTerminalConfigServiceDependencies()).GetConfig().IsAutoSyncNomenclature);
            // configViewModel is private, so it is read through reflection.
            var configViewModel = (ConfigViewModel)typeof(PluginSettingsViewModel).GetField("configViewModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(viewModel);
            Assert.True(configViewModel.IsLastSettingSaved);
            Assert.Equal(!wasAutoSync, configViewModel.IsAutoSyncNomenclature);
        }

        [Fact]
        public void ChooserReturnsTheChosenItem_CancelReturnsNone()
        {
            var items = new[] { "Gin", "Rum", "Vodka" };
            // The name selector upper-cases the display names, and "Gin" is preselected.
            var chooser = new ChooserViewModel<string>("Choose", items, i => i.ToUpper(), "Gin");
            var closed = 0;
            chooser.SetCloseBaseWindowAction(() => closed++);

            // Display names go through the selector, while Result keeps the original item.
            Assert.Equal(new[] { "GIN", "RUM", "VODKA" }, chooser.Items.Select(i => i.Name));
            Assert.True(chooser.Items[0].IsSelected);
            chooser.SelectCommand.Execute(chooser.Items[2]);
            chooser.SaveResultCommand.Execute(null);
            // Saving returns the item "Vodka", not its display name "VODKA".
            Assert.Equal("Vodka", chooser.Result);
            Assert.Equal(1, closed);

            // A non-null start value means that a null after cancelling proves the callback ran
            // with null.
            string given = "none yet";
            // The fifth argument is the callback that receives the chosen item.
            var cancelled = new ChooserViewModel<string>("Choose", items, i => i, "Rum", chosen => given = chosen);
            cancelled.CloseCommand.Execute(null);
            Assert.Null(cancelled.Result);
            Assert.Null(given);
        }

        [Fact]
        public void OpenForBottling_KnownStampWithItsVolumeWritesAnOpenBottle_InvalidStampIsRefused()
        {
            var viewModel = new OpenForBottlingViewModel(null, Guid.Empty);
            var closed = 0;
            viewModel.SetCloseBaseWindowAction(() => closed++);

            // "12345" is neither a valid stamp nor a valid EAN, so an OK message shows and no row
            // is added.
            viewModel.ProcessCode("12345");
            Assert.IsAssignableFrom<IOkMessageViewModel>(viewModel.PopupContent);
            Assert.Empty(viewModel.OpenForBottlings);
            ((IOkMessageViewModel)viewModel.PopupContent).CloseCommand.Execute(null);

            // The host reports this stamp as 700 ml of gin, and an editor opens for the user to
            // approve.
            viewModel.ProcessCode(Stamp);
            var editor = (IEditProductViewModel)viewModel.PopupContent;
            editor.ApproveCommand.Execute(null);
            var row = viewModel.OpenForBottlings.Single();
            // One row, with the volume in ml and a single scanned mark.
            Assert.Equal((gin, "Gin", 700, 1), (row.ProductId, row.ProductName, row.Volume, row.ScannedMarksCount));
            Assert.True(viewModel.IsEnableSave);

            viewModel.SaveCommand.Execute(null);
            var opened = storage.GetAllOpenForBottlingProducts().Single();
            // The 700 ml row is stored in litres, 700 / 1000 = 0.7.
            Assert.Equal((gin, Stamp, 0.7m), (opened.ProductId, opened.ExciseStamp, opened.Volume.Value));
            // Saving also queues the mark status with the host.
            Assert.Contains(host.Calls, c => c.Member == "AddEgaisMarkStatusIntoQueue");
            ((IOkMessageViewModel)viewModel.PopupContent).CloseCommand.Execute(null);
            // The window closes only after the result message is dismissed.
            Assert.Equal(1, closed);

            // A new view model over the same storage sees the bottle already opened and refuses
            // the stamp.
            viewModel = new OpenForBottlingViewModel();
            viewModel.ProcessCode(Stamp);
            Assert.Contains("already opened", ((IOkMessageViewModel)viewModel.PopupContent).Message);
        }

        [Fact]
        public void Inventarisation_CountingABottleStoresADraftRow()
        {
            // The bottle must already be open (0.7 l) before inventarisation can count it.
            storage.AddOpenForBottling(gin, "Gin", new List<string> { Stamp }, null, DateTime.Now, 0.7m);
            var viewModel = new InventarisationViewModel(new ViewModels.Dependencies.InventarisationViewModelDependencies());
            Assert.Null(viewModel.PopupContent);

            // Scanning the stamp opens a numpad for the bottle count.
            viewModel.ProcessCode(Stamp);
            var bottleCount = (INumpadViewModel)viewModel.PopupContent;
            bottleCount.Input = 1;
            bottleCount.SaveChangesCommand.Execute(null);
            // Opens a numpad for the volume of the only bottle volume listed.
            viewModel.ChangeProductVolumeCommand.Execute(viewModel.BottleVolumes.Single());
            var volume = (INumpadViewModel)viewModel.PopupContent;
            volume.Input = 350;
            volume.SaveChangesCommand.Execute(null);
            // Approving asks for confirmation first, and the draft is written only after Yes.
            viewModel.ApproveCommand.Execute(null);
            ((IYesNoMessageViewModel)viewModel.PopupContent).YesCommand.Execute(null);

            var product = storage.GetInventarisationDraftProducts().Single();
            Assert.Equal(gin, product.ProductId);
            // The draft stores the 350 as entered.
            Assert.Equal(350, storage.GetInventarisationDraftBottles().Single().Volume);
            viewModel.Dispose();
        }

        [Fact]
        public void Inventarisation_ApproveBeforeAProductIsChosen_ShowsNoError()
        {
            storage.AddOpenForBottling(gin, "Gin", new List<string> { Stamp }, null, DateTime.Now, 0.7m);
            var viewModel = new InventarisationViewModel(new ViewModels.Dependencies.InventarisationViewModelDependencies());

            // With no product counted, approving shows no popup at all.
            viewModel.ApproveCommand.Execute(null);

            Assert.Null(viewModel.PopupContent);
            viewModel.Dispose();
        }

        [Fact]
        public void CommonMarkSales_UpdateFailingAfterTheSentMessage_ShowsItsErrorOverTheMessage()
        {
            // An empty sale list, and an update function that always throws "No connection".
            var viewModel = new CommonMarkSalesInfoViewModel(new ICommonMarkSaleViewModel[0],
                () => throw new InvalidOperationException("No connection"), null, () => null, () => { });

            // Sending first puts an OK message in the popup.
            viewModel.SendAllToChestnyZnakCommand.Execute(null);
            var sent = (IOkMessageViewModel)viewModel.PopupContent;
            viewModel.UpdateCommand.Execute(null);

            // The update error covers the sent message without discarding it.
            Assert.Equal("No connection", ((IOkMessageViewModel)viewModel.PopupContent).Message);
            viewModel.GoToPreviousContent();
            // Popups stack: going back shows the exact sent-message instance again.
            Assert.Same(sent, viewModel.PopupContent);
        }

        [Fact]
        public void Inventarisation_LockHeldByAnotherTerminalIsReported()
        {
            var other = Guid.NewGuid();
            // Another terminal takes the draft lock and renews it, so the lock is held when the
            // view model opens.
            storage.TryAcquireInventarisationDraftLock(other, "Anna");
            storage.RenewInventarisationDraftLock(other, true);
            var bar = new HostDouble<ITerminal>();
            bar.Answers["get_Name"] = _ => "Bar";
            // The host resolves only that terminal's id, to a terminal named "Bar", and returns
            // null for any other id.
            host.Answers["TryGetTerminalById"] = args => (Guid)args[0] == other ? bar.Object : null;

            // The lock is checked during construction, with no command pressed.
            var viewModel = new InventarisationViewModel(new ViewModels.Dependencies.InventarisationViewModelDependencies());

            var message = ((IOkMessageViewModel)viewModel.PopupContent).Message;
            Assert.Contains("Bar", message);
            Assert.Contains("Anna", message);
            // Reporting the lock does not take it over from the other terminal.
            Assert.Equal(other, storage.GetInventarisationDraftLock().TerminalId);
        }

        [Fact]
        public void WeeklySaleTimeReturnsTheEditedWeek()
        {
            // Starts from the default weekly spans of a new Config.
            var viewModel = new AllowedDateTimeWeekSalesStrongAlcoholViewModel(new Config().GetAllowedTimeSpanWeekSalesStrongAlcohol());
            viewModel.SetCloseBaseWindowAction(() => { });
            Assert.True(viewModel.IsAllDaysChecked);

            // Edits Monday alone, which is why every day is no longer checked at the end.
            viewModel.SelectStartTimeCommand.Execute(DayOfWeekWithAll.Monday);
            var time = (ITimeViewModel)viewModel.PopupContent;
            time.HourUpArrowPressedCommand.Execute(null);
            time.SaveResultCommand.Execute(null);
            // The end time is set for all days at once.
            viewModel.SelectEndTimeCommand.Execute(DayOfWeekWithAll.AllDays);
            time = (ITimeViewModel)viewModel.PopupContent;
            time.HourDownArrowPressedCommand.Execute(null);
            time.SaveResultCommand.Execute(null);
            // Result stays null until the week itself is saved.
            Assert.Null(viewModel.Result);
            viewModel.SaveResultCommand.Execute(null);

            // Sunday keeps the 11:00 start, so one press of hour-up moved Monday to 12:00; the
            // 21:00 end set for all days applies to both days.
            Assert.Equal(new StartEndTimeSpanConfigModel(TimeSpan.FromHours(12), TimeSpan.FromHours(21)), viewModel.Result[DayOfWeek.Monday]);
            Assert.Equal(new StartEndTimeSpanConfigModel(TimeSpan.FromHours(11), TimeSpan.FromHours(21)), viewModel.Result[DayOfWeek.Sunday]);
            Assert.False(viewModel.IsAllDaysChecked);
        }
    }
}
