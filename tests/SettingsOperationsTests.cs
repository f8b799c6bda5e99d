using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Xml.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.AllowedDateTimeWeekSalesStrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Chooser;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Message;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Taps;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.NotificationTerminals;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.Data.DataTransferObjects;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Host;
using Xunit;
using Op = Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums.SettingsAndOperationsEnum;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// Stands for the plug-in's WPF windows, which cannot open here: Show plays the next scripted
    /// cashier action on the window's view model (none: the window is closed as it opened) and
    /// returns after it, as the real window returns once closed. The view model's OnWindowLoaded
    /// (the WPF Loaded event: keyboard and scanner hooks over PresentationCore) is not raised.
    /// </summary>
    public sealed class ScriptedWindows : IWindowsShower
    {
        /// <summary>
        /// Actions wait here for the next Show. One is dequeued per window in queue order, whatever
        /// that window's type; In&lt;T&gt; turns a mismatch into a failed assertion.
        /// </summary>
        private readonly Queue<Action<IWindowViewModelBase>> script = new Queue<Action<IWindowViewModelBase>>();

        /// <summary>
        /// Every view model shown, in order, including windows that found no action left. Tests
        /// index it to tell which window opened when.
        /// </summary>
        public List<IWindowViewModelBase> Shown { get; } = new List<IWindowViewModelBase>();

        public void Then(Action<IWindowViewModelBase> action) => script.Enqueue(action);

        public void Show(IWindowViewModelBase viewModel)
        {
            // Recorded before its action runs, so a window opened from inside an action lands
            // after the one that opened it.
            Shown.Add(viewModel);
            (viewModel as IBaseWindowViewModelBase)?.SetCloseBaseWindowAction(() => { });
            // With the queue empty the window counts as closed as soon as it opened.
            if (script.Count > 0)
                script.Dequeue()(viewModel);
        }

        /// <summary>
        /// No file is ever picked.
        /// </summary>
        public string GetPathFromStandardOpenFileDialog(string filter = null) => null;

        /// <summary>
        /// No resource is found for any key.
        /// </summary>
        public object FindWindowResource(object key) => null;
    }

    /// <summary>
    /// The plug-in started by the host stand-in on a temporary folder, over a config written
    /// beforehand and the host's catalogue, nomenclature and EGAIS data; its window shower is
    /// ScriptedWindows, popups are answered by the host's ScriptedAnswers.
    /// </summary>
    public abstract class HostedPluginTests : IDisposable
    {
        /// <summary>
        /// The FSRAR id written to the config and given to the host's EGAIS mark.
        /// </summary>
        protected const string Fsrar = "030000000001";
        /// <summary>
        /// Used for the transport module and both ChestnyZnak addresses; no test in this file
        /// starts a server behind it.
        /// </summary>
        protected const string Offline = "http://127.0.0.1:1";
        /// <summary>
        /// The excise stamp of the host's EGAIS mark for Gin, with 700 as its volume.
        /// </summary>
        protected const string Stamp = "22N0000123456789012345678901234567890123456789012345678901234567890A";
        /// <summary>
        /// A scanned marking code with a GS separator, used as the keg mark and in withdrawals.
        /// </summary>
        protected const string MarkCode = "0104600000000015215Kp9zQ\u001D93AbCd";
        /// <summary>
        /// New ids for every test instance; each serves as both the nomenclature id and its menu
        /// item id.
        /// </summary>
        protected readonly Guid Gin = Guid.NewGuid(), Lager = Guid.NewGuid(), Ale = Guid.NewGuid();
        protected readonly ScriptedWindows Windows = new ScriptedWindows();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "amp-hosted-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Null until Start, which Dispose allows for.
        /// </summary>
        protected TerminalHost Host;

        protected void Start(Action<Config> configure = null)
        {
            var bar = new Terminal("Bar");
            // Unlike RunningTerminal there are no registers, and only one host product is added
            // below.
            Host = new TerminalHost(bar, new TerminalsGroup("Cafe", bar, new Terminal("Hall")), Path.Combine(folder, "data"), Path.Combine(folder, "configs"))
                { Users = { new User("Admin", "1111") } };
            // One row per product type. Shop vodka's id is used nowhere else.
            Host.Nomenclature.AddRange(new[]
            {
                Nomenclature(Gin, "Gin", "LIQUOR"), Nomenclature(Lager, "Lager", "DRAUGHT_BEER"), Nomenclature(Ale, "Bottled ale", "PACKED_BEER"),
                Nomenclature(Guid.NewGuid(), "Shop vodka", "RETAIL_LIQUOR")
            });
            // Lager is the only host product. Keg tests choose it, and one test sets its unit
            // later.
            Host.Products.Add(new Product("Lager") { Id = Lager, Barcodes = { "4600000000015" } });
            Host.EgaisMarks.Add(new EgaisMark(Stamp, Fsrar, Gin, 700));
            // Nomenclature auto-sync and the transport module's stamp check are off and products
            // without dishes are shown, unless configure changes them.
            var config = new Config(true)
            {
                IsAutoSyncNomenclature = false, IsShowProductsWithoutDishes = true, IsCheckExciseStampActivityInUtm = false,
                FsrarId = Fsrar, UtmAddress = Offline, ChestnyZnakAddressV3 = Offline, ChestnyZnakAddressV4 = Offline
            };
            // Runs after the defaults, so a test may override any of them.
            configure?.Invoke(config);
            Directory.CreateDirectory(Host.ConfigsFolder);
            // The file is written before the start, so the plug-in loads it on starting.
            using (var file = File.Create(ConfigFile))
                new XmlSerializer(typeof(Config)).Serialize(file, config);

            Host.StartPlugin<AlcoholMarkingPlugin>();
            // Registered only after StartPlugin, so the tests' shower is the registration the
            // container holds from then on.
            ContainerService.Instance.Register<IWindowsShower>(() => Windows).AsSingleton();
            // Returns once the plug-in has registered its first external operation, not all of
            // them as RunningTerminal waits for.
            WaitFor(() => Host.ExternalOperations.Any());
        }

        /// <summary>
        /// A 0.5 volume row whose SKU is the name prefixed, with the id as its own menu item.
        /// </summary>
        private static AlcoholMarkingProduct Nomenclature(Guid id, string name, string type) =>
            new AlcoholMarkingProduct(id, "SKU-" + name, name, id, null, 0.5m, null, null, type);

        /// <summary>
        /// The file Start wrote and the plug-in saves settings to.
        /// </summary>
        private string ConfigFile => Path.Combine(Host.ConfigsFolder, "AlcoholMarkingPluginConfig.xml");

        /// <summary>The config as the plug-in saved it.</summary>
        protected Config SavedConfig()
        {
            // Reads the file back as saved.
            using (var file = File.OpenRead(ConfigFile))
                return (Config)new XmlSerializer(typeof(Config)).Deserialize(file);
        }

        /// <summary>
        /// Raw text, for an exact before-and-after comparison.
        /// </summary>
        protected string SavedConfigText() => File.ReadAllText(ConfigFile);

        /// <summary>The plug-in's own storage, as it registered it.</summary>
        protected static T Db<T>() => ContainerService.Instance.Resolve<T>();

        /// <summary>
        /// Replaces any answers still unused from an earlier press.
        /// </summary>
        protected void Answer(params object[] answers) => Host.ViewManager.Answers = new ScriptedAnswers(answers);

        /// <summary>
        /// A snapshot list of the popups of one kind, in the order raised.
        /// </summary>
        protected IReadOnlyList<HostRecord> Popups(string kind) => Host.ViewManager.Popups.Where(p => p.Kind == kind).ToList();

        /// <summary>
        /// Wraps a typed action for the script. Assert.IsAssignableFrom fails the test if the
        /// window shown is not a T.
        /// </summary>
        protected static Action<IWindowViewModelBase> In<T>(Action<T> action) => window => action(Assert.IsAssignableFrom<T>(window));

        /// <summary>
        /// Polls every 100 ms until the condition holds or the seconds run out, then asserts it
        /// once more, so a timeout fails the test instead of returning.
        /// </summary>
        protected static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(seconds))
                Thread.Sleep(100);
            Assert.True(condition());
        }

        public void Dispose()
        {
            // Host is null when a test never reached Start.
            Host?.StopPlugin();
            // The container is one process-wide instance, which is why both test classes sit in
            // the Container collection that xUnit runs one test at a time.
            ContainerService.Instance.Dispose();
            // Releases pooled SQLite connections so the folder's database can be deleted. A failed
            // delete is ignored.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Job 2: the plugin-menu button as the host presses it. In the settings window (the script)
    /// a page command sets FunctionToCallAfterCloseWindow; PluginOperationsButtons runs that
    /// member's entry of its map and reopens the window, which then closes with no choice.
    /// </summary>
    [Collection("Container")]
    public sealed class SettingsOperationsTests : HostedPluginTests
    {
        private void Settings(params Action<IWindowViewModelBase>[] script)
        {
            // The whole script is queued before the press.
            foreach (var step in script)
                Windows.Then(step);
            // The press runs synchronously through every queued step, because each Show plays its
            // step before returning.
            Host.PressPluginMenuButton(UIResources.AlcoholMarkingPluginSettings);
        }

        /// <summary>The cashier opens the page (null: the main operations) and presses its command.</summary>
        private static Action<IWindowViewModelBase> Choose(string page, string command, Op operation) => In<PluginSettingsViewModel>(settings =>
        {
            // A null page means the main operations area, which needs no page command.
            var area = page == null ? settings.MainOperationsViewModel : Open(settings, page);
            ((ICommand)area.GetType().GetProperty(command).GetValue(area)).Execute(null);
            // The command must have picked the expected operation; it runs only after the window
            // closes.
            Assert.Equal(operation, settings.FunctionToCallAfterCloseWindow);
        });

        /// <summary>
        /// Runs the page command, then returns the view model holding that page's commands.
        /// </summary>
        private static object Open(PluginSettingsViewModel settings, string page)
        {
            ((ICommand)typeof(PluginSettingsViewModel).GetProperty(page).GetValue(settings)).Execute(null);
            // Chosen by the page name's prefix, with light alcohol as the fallback. For example,
            // "DraughtBeerSettingsCommand" and "PackedBeerAlcoholSettingsCommand" match none of
            // the three prefixes and resolve to LightAlcoholViewModel.
            return page.StartsWith("StrongAlcohol") ? settings.StrongAlcoholViewModel
                : page.StartsWith("Nomenclature") ? settings.CommonSettingsViewModel
                : page.StartsWith("Mark") ? settings.MarkViewModel
                : settings.LightAlcoholViewModel;
        }

        [Fact]
        public void Withdrawal_ForTheRetailReason_OffersEveryProductGroupOfTheList()
        {
            Start(c => c.IsUseCommonMark = true);
            // Index 2 answers the first chooser; the second chooser, the one checked below, is
            // dismissed with null.
            Answer(2, null);

            Settings(Choose(null, "WithdrawalCommand", Op.Withdrawal));

            // The second chooser raised is the product group one.
            var groups = Popups("ShowChooserPopup")[1];
            Assert.Equal(UIResources.SelectProductGroup, groups.Title);
            // Exactly these four groups, in this order.
            Assert.Equal(new[] { UIResources.Parfum, UIResources.Clothes, UIResources.Wheelchairs, UIResources.Tyres }, (IEnumerable<string>)groups.Data);
        }

        [Theory]
        [InlineData("LightAlcoholSettingsCommand", "SetInnCommand", Op.SetChestnyZnakInn, nameof(Config.Inn), "7707083893")]
        [InlineData("LightAlcoholSettingsCommand", "SetKppCommand", Op.SetChestnyZnakKpp, nameof(Config.Kpp), "773601001")]
        [InlineData("LightAlcoholSettingsCommand", "SetFiasIdCommand", Op.SetFiasId, nameof(Config.FiasId), "0c5b2444-70a0-4932-980c-b4dc0d3f02b5")]
        [InlineData("LightAlcoholSettingsCommand", "SetChestnyZnakAddressV3Command", Op.SetChestnyZnakAddressV3, nameof(Config.ChestnyZnakAddressV3), "http://127.0.0.1:2/api/v3/true-api")]
        [InlineData("LightAlcoholSettingsCommand", "SetChestnyZnakAddressV4Command", Op.SetChestnyZnakAddressV4, nameof(Config.ChestnyZnakAddressV4), "http://127.0.0.1:2/api/v4/true-api")]
        [InlineData("MarkSettingsCommand", "SetInnCommand", Op.SetChestnyZnakInnCommonMark, nameof(Config.InnCommonMark), "500100732259")]
        [InlineData("StrongAlcoholCommonSettingsCommand", "SetFsrarIdCommand", Op.SetFsrarId, nameof(Config.FsrarId), "030000000777")]
        [InlineData("StrongAlcoholCommonSettingsCommand", "SetUtmAddressCommand", Op.SetUtmAddress, nameof(Config.UtmAddress), "http://127.0.0.1:3")]
        public void TextSetting_TypedOnTheKeyboard_IsSaved(string page, string command, Op operation, string setting, string typed)
        {
            // Defaults only: no feature switch is needed for a text setting.
            Start();
            Answer(typed);

            Settings(Choose(page, command, operation));

            // The config property named by the theory row holds the typed text after the save.
            Assert.Equal(typed, typeof(Config).GetProperty(setting).GetValue(SavedConfig()));
            // Text settings are typed on the on-screen keyboard, and exactly once.
            Assert.Single(Popups("ShowKeyboard"));
            // Exactly one OK popup follows the save.
            Assert.Single(Popups("ShowOkPopup"));
            // The window reopened after the operation and closed with no choice.
            Assert.Equal(2, Windows.Shown.Count);
        }

        [Theory]
        [InlineData("NomenclatureSettingsCommand", "PeriodMinutesSyncNomenclatureCommand", Op.SetPeriodMinutesSyncNomenclature, nameof(Config.PeriodMinutesSyncNomenclature), 30)]
        [InlineData("LightAlcoholSettingsCommand", "SetPeriodMinutesChestnyZnakDataExchangeCommand", Op.SetPeriodMinutesChestnyZnakDataExchange, nameof(Config.PeriodMinutesChestnyZnakDataExchange), 15)]
        [InlineData("LightAlcoholSettingsCommand", "SetStorageDaysLimitCommand", Op.SetStorageDaysLimit, nameof(Config.StorageDaysLimit), 90)]
        [InlineData("StrongAlcoholTimeSettingsCommand", "SetNotificationTimeCommand", Op.SetNotificationTime, nameof(Config.SaleTimeNotificationInMinutes), 45)]
        [InlineData("StrongAlcoholTimeSettingsCommand", "SetNotificationDisplayPeriodicityCommand", Op.SetNotificationDisplayPeriodicity, nameof(Config.SaleTimeNotificationPeriodicityInMinutes), 20)]
        [InlineData("StrongAlcoholCommonSettingsCommand", "SetVolumeNotificationPeriodicityInMinutesCommand", Op.SetVolumeNotificationPeriodicityInMinutes, nameof(Config.VolumeNotificationPeriodicityInMinutes), 7)]
        public void NumberSetting_EnteredInItsRange_IsSaved(string page, string command, Op operation, string setting, int entered)
        {
            Start();
            Answer(entered);

            Settings(Choose(page, command, operation));

            // The number is saved as entered, read back through the property the theory row names.
            Assert.Equal(entered, typeof(Config).GetProperty(setting).GetValue(SavedConfig()));
            Assert.Single(Popups("ShowOkPopup"));
        }

        [Fact]
        public void NumberOutOfItsRange_IsRefusedAndAskedAgain_ThenDismissingKeepsTheOldValue()
        {
            Start();
            // Only 10 is answered, so the input dialog asked again finds no answer and is
            // dismissed.
            Answer(10);

            Settings(Choose("LightAlcoholSettingsCommand", "SetStorageDaysLimitCommand", Op.SetStorageDaysLimit));

            // The dialog was shown twice: once for the refused value, once more after the error.
            Assert.Equal(2, Popups("ShowInputDialog").Count);
            // Storage days must lie between 30 and 365, and the message names 10, 30 and 365.
            Assert.Equal(string.Format(UIResources.ErrorValueOutOfRangeFormat, 10, 30, 365), Assert.Single(Popups("ShowErrorPopup")).Text);
            // Nothing was saved, so the default stays.
            Assert.Equal(Config.DefaultStorageDaysLimit, SavedConfig().StorageDaysLimit);
        }

        [Fact]
        public void DismissedOrCancelledPopups_LeaveTheConfigAsItWas()
        {
            Start();
            // Gives the rounding chooser a suitable discount to offer, so that popup appears.
            Host.DiscountTypes.Add(new DiscountType("Rounding"));
            // The config file as first written.
            var before = SavedConfigText();

            // Nothing is answered: the keyboard, the confirmation and the chooser are dismissed;
            // the sale-time window closes without saving.
            Settings(Choose("LightAlcoholSettingsCommand", "SetInnCommand", Op.SetChestnyZnakInn),
                Choose("PackedBeerAlcoholSettingsCommand", "SetIsSendKegBeerEgaisWriteOffActsCommand", Op.SetIsSendKegBeerEgaisWriteOffActs),
                Choose("LightAlcoholSettingsCommand", "SetRoundingDiscountCommand", Op.SetRoundingDiscount),
                Choose("StrongAlcoholTimeSettingsCommand", "SetStrongAlcoholSaleTimeIntervalCommand", Op.SetStrongAlcoholSaleTimeInterval));

            // Three host popups, in order. The sale-time window is a window, so it is not among
            // them.
            Assert.Equal(new[] { "ShowKeyboard", "ShowOkCancelPopup", "ShowChooserPopup" }, Host.ViewManager.Popups.Select(p => p.Kind));
            // Shown[0]–[3] are the settings window playing the four steps, [4] the sale-time
            // window opened by the last step with the queue empty, and [5] the reopened settings
            // window.
            Assert.IsType<AllowedDateTimeWeekSalesStrongAlcoholViewModel>(Windows.Shown[4]);
            // Byte for byte the same file.
            Assert.Equal(before, SavedConfigText());
        }

        [Theory]
        [InlineData("SetIsSendKegBeerEgaisWriteOffActsCommand", Op.SetIsSendKegBeerEgaisWriteOffActs, nameof(Config.IsSendKegBeerEgaisWriteOffActs))]
        [InlineData("SetIsSendPackedBeerEgaisWriteOffActsCommand", Op.SetIsSendPackedBeerEgaisWriteOffActs, nameof(Config.IsSendPackedBeerEgaisWriteOffActs))]
        public void FlagOperation_Confirmed_TogglesTheFlag(string command, Op operation, string flag)
        {
            Start();
            // Confirms the OK/Cancel question.
            Answer(true);

            Settings(Choose("PackedBeerAlcoholSettingsCommand", command, operation));

            // The flag was off before, so confirming leaves it on.
            Assert.Equal(true, typeof(Config).GetProperty(flag).GetValue(SavedConfig()));
            // Exactly one confirmation question.
            Assert.Single(Popups("ShowOkCancelPopup"));
        }

        [Fact]
        public void Certificates_ChosenFromTheStore_AreSavedForBeerAndForCommonMarks()
        {
            using (var certificate = new TestCertificate())
            {
                Start();
                // Position of the temporary test certificate in the signer list; the same index
                // answers both choosers.
                var index = Signer.GetSignerCertificates().FindIndex(c => c.FullSubjectName == certificate.Certificate.Subject);
                Answer(index, index);

                Settings(Choose("LightAlcoholSettingsCommand", "SetCertificateNameCommand", Op.SetCertificateName),
                    Choose("MarkSettingsCommand", "SetCertificateNameCommand", Op.SetCertificateNameCommonMark));

                var config = SavedConfig();
                // Both the beer and the common-mark certificate names are the test certificate's
                // subject.
                Assert.Equal((certificate.Certificate.Subject, certificate.Certificate.Subject), (config.CertificateName, config.CertificateNameCommonMark));
                // The expiration saved is the certificate's NotAfter, compared by date only.
                Assert.Equal(certificate.Certificate.NotAfter.Date, config.CertificateExpiration?.Date);
                // Both expirations are equal.
                Assert.Equal(config.CertificateExpiration, config.CertificateCommonMarkExpiration);
            }
        }

        [Fact]
        public void RoundingDiscount_OnlySuitableDiscountsAreOffered_TheChosenOneIsSaved_NoneSuitableIsReported()
        {
            Start();
            var rounding = new DiscountType("Rounding");
            // Fixed has DiscountByFlexibleSum off and Old is inactive; only Rounding suits.
            Host.DiscountTypes.AddRange(new[] { new DiscountType("Fixed") { DiscountByFlexibleSum = false }, rounding, new DiscountType("Old") { IsActive = false } });
            Answer("Rounding");
            // Built once and queued for both presses.
            var choose = Choose("LightAlcoholSettingsCommand", "SetRoundingDiscountCommand", Op.SetRoundingDiscount);

            Settings(choose);
            // The chooser lists only Rounding.
            Assert.Equal(new[] { "Rounding" }, (IEnumerable<string>)Assert.Single(Popups("ShowChooserPopup")).Data);
            Assert.Equal(rounding.Id, SavedConfig().DiscountForRoundingId);

            // With Rounding gone, no discount suits.
            Host.DiscountTypes.Remove(rounding);
            Settings(choose);
            // The second press reports that none suits.
            Assert.Equal(UIResources.PossibleDiscountForRoundingNotFound, Popups("ShowOkPopup").Last().Text);
            // The earlier choice stays saved.
            Assert.Equal(rounding.Id, SavedConfig().DiscountForRoundingId);
        }

        [Fact]
        public void NomenclatureLoad_StoresTheHostsAlcohol_AndTheSelectionWindowSwitchesAProductOff()
        {
            Start();
            // Confirms the load question.
            Answer(true);

            Settings(Choose("NomenclatureSettingsCommand", "LoadNomenclatureCommand", Op.LoadAlcoholProducts),
                Choose("StrongAlcoholCommonSettingsCommand", "NomenclatureCommand", Op.SetStrongAlcoholNomenclatures),
                In<IMenuItemProductInfoSelectionViewModel>(selection =>
                {
                    Assert.Equal("Gin", selection.Products.Single().ProductName);
                    selection.Products.Single().IsAlcoholInUse = false;
                    selection.SaveChangesCommand.Execute(null);
                }));

            // The load reports 3 products: the fourth row, Shop vodka of type RETAIL_LIQUOR, is
            // not among the rows stored.
            Assert.Equal(string.Format(UIResources.LoadProductsAndVolumesOk, 3), Popups("ShowOkPopup").First().Text);
            var stored = Db<ICommonDbOperations>().GetAllMenuItemProductInfos();
            // Sorted by name. Gin is the only one off, switched off in the selection window.
            Assert.Equal(new[] { ("Bottled ale", AlcoholProductType.PackedBeer, true), ("Gin", AlcoholProductType.StrongAlcohol, false), ("Lager", AlcoholProductType.DraughtBeer, true) },
                stored.OrderBy(p => p.RawProductName).Select(p => (p.RawProductName, p.AlcoholProductType, p.IsUse)));
        }

        [Fact]
        public void Taps_AreAddedRenamedAndRemoved()
        {
            Start();
            var taps = Db<IKegTapAndAmountDbOperations>();

            // The new tap's name.
            Answer("Tap 1");
            Settings(Choose("DraughtBeerSettingsCommand", "AddTapCommand", Op.AddTap));
            Assert.Equal("Tap 1", taps.GetAllKegTaps().Single().Name);

            // Tap index 0, then its new name.
            Answer(0, "Window tap");
            Settings(Choose("DraughtBeerSettingsCommand", "EditTapCommand", Op.EditTap));
            Assert.Equal("Window tap", taps.GetAllKegTaps().Single().Name);

            // Removes the tap at index 0.
            Answer(0);
            Settings(Choose("DraughtBeerSettingsCommand", "RemoveTapCommand", Op.RemoveTap));
            Assert.Empty(taps.GetAllKegTaps());
        }

        [Fact]
        public void Keg_ConnectedToATap_WritesTheTapItsDocumentAndWithdrawal_DisconnectingFreesTheTap()
        {
            // Draught beer on, with INN and KPP set so the connection is not refused, keg
            // expiration off, and the draught-beer withdrawal document created automatically.
            Start(c => { c.IsUseDraughtBeer = true; c.IsAutoSyncNomenclature = true; c.Inn = "7707083893"; c.Kpp = "773601001"; c.IsUseKegExpirationToChestnyZnak = false; c.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak = true; });
            var db = Db<IKegTapAndAmountDbOperations>();
            db.AddTap("Tap 1");
            // Tap index 0, then the keg's scanned mark.
            Answer(0, MarkCode);

            Settings(Choose(null, "ConnectingKegToTapCommand", Op.ConnectingKegToTap), In<IChooserViewModel>(chooser =>
            {
                // The product chooser lists only Lager, the one host product.
                Assert.Equal(new[] { "Lager" }, chooser.Items.Select(i => i.Name));
                chooser.SaveResultCommand.Execute(null);
            }));

            var tap = db.GetAllKegTaps().Single();
            // The tap now holds Lager and the scanned mark.
            Assert.Equal((Lager, MarkCode), (tap.ProductId.Value, tap.CommodityMark));
            var document = db.GetAllDocuments().Single();
            // With keg expiration off, the document carries no expiration.
            Assert.Equal((Lager, MarkCode, (DateTime?)null), (document.ProductId, document.CommodityMark, document.ExpirationDateTime));
            // The withdrawal document points back to the tap document.
            Assert.Equal(document.Id, Db<ICommonMarkDbOperations>().GetAllWithdrawalDocuments().Single().ConnectToTapDocumentId);
            Assert.Equal(string.Format(UIResources.TapConnectionSuccessfullFormat, "Lager"), Popups("ShowOkPopup").Single().Text);

            Answer(0);
            Settings(Choose("DraughtBeerSettingsCommand", "DisconnectingKegFromTapCommand", Op.DisconnectingKegFromTap));
            // Disconnecting clears the tap's product.
            Assert.Null(db.GetAllKegTaps().Single().ProductId);
            // The tap's document is kept.
            Assert.Single(db.GetAllDocuments());
        }

        [Fact]
        public void VersionWithoutTtk_KegProductsAreChosenFromTheMenu_AndAKegOfOneIsConnectedAtAPouringAmount()
        {
            Start(c => { c.IsUseDraughtBeer = true; c.UseVersionWithLoadTTK = false; c.Inn = "7707083893"; c.Kpp = "773601001"; c.IsUseKegExpirationToChestnyZnak = false; });
            // The plug-in warns at start that this version is deprecated, in a window of its own.
            WaitFor(() => Windows.Shown.Count == 1 || Host.Log.Lines.Any(l => l.Contains("Error while showing TTK mode warning")));
            // Lager is now sold in litres.
            Host.Products.Single().Unit = "л";
            var db = Db<IKegTapAndAmountDbOperations>();
            db.AddTap("Tap 1");
            // A pouring amount of 0.5, the one the connection below takes.
            db.AddAmount(0.5m);
            Answer(0, MarkCode);

            // The steps run in order: the keg-products command, its selection window switching
            // Lager on, the connect command, and its product chooser.
            Settings(Choose("DraughtBeerSettingsCommand", "NomenclatureCommand", Op.SetKegNomenclatures),
                In<IProductsSelectionViewModel>(window =>
                {
                    window.Products.Single().IsAlcoholInUse = true;
                    window.SaveChangesCommand.Execute(null);
                }),
                Choose("DraughtBeerSettingsCommand", "ConnectingKegToTapCommand", Op.ConnectingKegToTap),
                In<IChooserViewModel>(chooser => chooser.SaveResultCommand.Execute(null)));

            Assert.Equal(Lager, db.GetAllKegAlcoholProducts().Single().ProductId);
            Assert.Equal(Lager, db.GetAllKegTaps().Single().ProductId);
            // The first OK popup confirms the keg product change.
            Assert.Equal(UIResources.KegAlcoholProductsChanged, Popups("ShowOkPopup").First().Text);
        }

        [Fact]
        public void KegConnection_WithoutTapsProductsInnAndKpp_IsRefusedNamingEachMissingSetting()
        {
            // Draught beer on, but no tap, no keg product, no INN and no KPP or FIAS id.
            Start(c => c.IsUseDraughtBeer = true);

            Settings(Choose("DraughtBeerSettingsCommand", "ConnectingKegToTapCommand", Op.ConnectingKegToTap));

            // One popup whose text holds one missing setting per line.
            var error = Assert.Single(Host.ViewManager.Popups).Text.Split('\n');
            // Every missing setting is named, in this order.
            Assert.Equal(new[] { UIResources.KegProductsNotConfiguredError, UIResources.TapsNotConfiguredError, UIResources.InnNotConfiguredError, UIResources.KppOrFiasIdNotConfiguredError }, error);
            // No document was written.
            Assert.Empty(Db<IKegTapAndAmountDbOperations>().GetAllDocuments());
        }

        [Fact]
        public void Amounts_AreAddedAndRemoved_AnAmountThatIsNoNumberIsRefused()
        {
            Start();
            var db = Db<IKegTapAndAmountDbOperations>();
            // Built once and queued for each press.
            var amounts = Choose("DraughtBeerSettingsCommand", "AmountsCommand", Op.ShowAmountOperations);

            // The menu entry, then the amount typed as text.
            Answer(UIResources.AmountOperationAddAmount, "0.5");
            Settings(amounts);
            Answer(UIResources.AmountOperationAddAmount, "half");
            Settings(amounts);
            Assert.Equal(0.5m, db.GetAllAmounts().Single().Value);
            // "half" is refused with exactly one error popup and nothing stored.
            Assert.Equal(UIResources.AmountEnteredIncorrectlyError, Popups("ShowErrorPopup").Single().Text);

            // "0.500" removes the stored 0.5, so the two are matched as numbers.
            Answer(UIResources.AmountOperationRemoveAmount, "0.500");
            Settings(amounts);
            Assert.Empty(db.GetAllAmounts());
        }

        [Fact]
        public void Withdrawal_ScannedCodesBecomeAQueuedDocument_InvalidAndRepeatedCodesAreNotTaken()
        {
            Start();
            // The first reason in the plug-in's list.
            var reason = WithdrawalReasonInfo.GetWithdrawalReasonInfos().First();
            // Two chooser indices, then the scanned entries: a valid code, an invalid one, the
            // same valid code again, then an empty entry and a confirmation.
            Answer(0, 0, MarkCode, "12345", MarkCode, "", true);

            Settings(Choose(null, "WithdrawalCommand", Op.Withdrawal));

            var document = Db<ICommonMarkDbOperations>().GetAllWithdrawalDocuments().Single();
            // The document has the first reason.
            Assert.Equal(reason.Value, document.WithdrawalReason);
            // Only the valid code is kept, once.
            Assert.Equal(new[] { MarkCode }, Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(document.CommodityMarks));
            // The one error popup is for "12345".
            Assert.Single(Popups("ShowErrorPopup"));
            // The repeated code is reported as already scanned.
            Assert.Equal(UIResources.CodeAlreadyScanned, Popups("ShowOkPopup").First().Text);
        }

        [Fact]
        public void ExciseStampVolume_OfAnOpenBottle_IsChanged_AStampNotOpenedIsRefused()
        {
            // Auto-sync is on here, unlike the default from Start.
            Start(c => c.IsAutoSyncNomenclature = true);
            var bottles = Db<IOpenForBottlingDbOperations>();
            // Gin's stamp is opened at 0.7 l.
            bottles.AddOpenForBottling(Gin, "Gin", new List<string> { Stamp }, null, DateTime.Now, 0.7m);
            // Built once and queued for each press.
            var change = Choose("StrongAlcoholOperationsCommand", "ChangeExciseStampVolumeCommand", Op.ChangeExciseStampVolume);
            // The stamp, then 500 ml; it is saved as 0.5 l.
            Answer(Stamp, 500);

            // The chooser step confirms its preselected result.
            Settings(change, In<IChooserViewModel>(chooser => chooser.SaveResultCommand.Execute(null)));

            Assert.Equal(0.5m, bottles.GetAllOpenForBottlingProducts().Single().Volume);
            // Exactly one OK popup confirms the change.
            Assert.Equal(UIResources.ExciseStampVolumeChangedSuccess, Popups("ShowOkPopup").Single().Text);

            // Only the prefix changes, giving a stamp that no open bottle carries.
            var other = Stamp.Replace("22N", "22M");
            Answer(other);
            Settings(change);
            // The error popup names the unknown stamp.
            Assert.Equal(string.Format(UIResources.ExciseStampNotFound, other), Popups("ShowErrorPopup").Single().Text);

            // Used up by cocktails, the bottle gets volume again: its stamp is queued as available.
            bottles.BlockStrongAlcoholCocktailVolumes(new[] { (Stamp, 0.5m) }, DateTime.Now);
            // 600 ml for the bottle that cocktails used up.
            Answer(Stamp, 600);
            Settings(change, In<IChooserViewModel>(chooser => chooser.SaveResultCommand.Execute(null)));
            // Exactly one status call was queued, and it carries one record.
            var queued = ((IReadOnlyList<(string, string, ExciseStatus, DateTime)>)Host.EgaisCalls.Single(c => c.Kind == "AddEgaisMarkStatusIntoQueue").Data).Single();
            // The stamp is queued as available.
            Assert.Equal((Stamp, ExciseStatus.Available), (queued.Item1, queued.Item3));
        }

        [Fact]
        public void SaleTimeInterval_EditedInItsWindow_IsSaved()
        {
            Start();

            Settings(Choose("StrongAlcoholTimeSettingsCommand", "SetStrongAlcoholSaleTimeIntervalCommand", Op.SetStrongAlcoholSaleTimeInterval),
                In<AllowedDateTimeWeekSalesStrongAlcoholViewModel>(week =>
                {
                    // Opens the time popup for Monday's start.
                    week.SelectStartTimeCommand.Execute(DayOfWeekWithAll.Monday);
                    // The time picker is the week window's popup content.
                    var time = (ITimeViewModel)week.PopupContent;
                    // One hour up.
                    time.HourUpArrowPressedCommand.Execute(null);
                    // Saves the time, then the week window saves.
                    time.SaveResultCommand.Execute(null);
                    week.SaveResultCommand.Execute(null);
                }));

            // The week as saved, read back through the config.
            var saved = SavedConfig().GetAllowedTimeSpanWeekSalesStrongAlcohol();
            // Monday moved from 11:00 to 12:00, one hour up.
            Assert.Equal(TimeSpan.FromHours(12), saved[DayOfWeek.Monday].Start);
            // Tuesday, untouched, keeps 11:00.
            Assert.Equal(TimeSpan.FromHours(11), saved[DayOfWeek.Tuesday].Start);
            Assert.Equal(UIResources.SavedSaleInterval, Popups("ShowOkPopup").Single().Text);
        }

        [Fact]
        public void NotificationTerminals_ChosenInTheirWindow_AreSaved()
        {
            Start();

            Settings(Choose("StrongAlcoholCommonSettingsCommand", "ConfigureNotificationTerminalsCommand", Op.ConfigureNotificationTerminals),
                In<NotificationTerminalsViewModel>(window =>
                {
                    // Turning off "all terminals" lets single terminals be switched.
                    window.IsAllTerminalsSelected = false;
                    // Hall is switched off.
                    window.Terminals.Single(t => t.Name == "Hall").IsEnabled = false;
                    window.SaveResultCommand.Execute(null);
                }));

            // The choices are saved as set in the window.
            var config = SavedConfig();
            Assert.False(config.IsAllTerminalsSelected);
            // Both terminals of the group are listed, in group order, with only Bar enabled.
            Assert.Equal(new[] { ("Bar", true), ("Hall", false) }, config.Terminals.Select(t => (t.Name, t.IsEnabled)));
        }

        [Fact]
        public void TapsAndDocumentsWindows_ShowTheConnectedKegAndItsDocuments()
        {
            Start(c => { c.IsUseDraughtBeer = true; c.IsAutoSyncNomenclature = true; });
            var db = Db<IKegTapAndAmountDbOperations>();
            db.AddTap("Tap 1");
            // Lager's keg with the scanned mark is already on Tap 1 before the press.
            db.AddKegOnTap(db.GetAllKegTaps().Single().Id, Lager, MarkCode, DateTime.Now, 24, null);

            Settings(Choose(null, "ShowTapInfoCommand", Op.ShowTapInfo),
                In<ITapsInfoViewModel>(window =>
                {
                    // The taps window lists the one tap with its product and mark.
                    Assert.Equal(("Tap 1", "Lager", MarkCode), window.Taps.Select(t => (t.Name, t.ProductName, t.CommodityMark)).Single());
                    // Answering No to the disconnection leaves the keg on the tap.
                    window.ShowTapInfoCommand.Execute(window.Taps.Single());
                    // The single-tap view opens as the window's popup content.
                    var tap = (ISingleTapViewModel)window.PopupContent;
                    tap.DisconnectingKegCommand.Execute(null);
                    ((IYesNoMessageViewModel)tap.PopupContent).NoCommand.Execute(null);
                    // The popup content is cleared after No.
                    Assert.Null(tap.PopupContent);
                    // The mark is still on the tap.
                    Assert.Equal(MarkCode, db.GetAllKegTaps().Single().CommodityMark);
                }),
                Choose(null, "ShowDraftBeerDocumentsCommand", Op.ShowDraftBeerDocuments),
                In<IDocumentsInfoViewModel>(window => Assert.Equal(("Lager", MarkCode), window.Documents.Select(d => (d.ProductName, d.CommodityMark)).Single())));

            // Shown windows: settings, taps, settings, documents, and the settings window reopened
            // with an empty queue.
            Assert.Equal(5, Windows.Shown.Count);
            // The Yes/No question is window content, so the host saw no popup.
            Assert.Empty(Host.ViewManager.Popups);
        }

        [Fact]
        public void RejectedKegDocument_WithItsCancelledWithdrawal_IsRecreatedWithANewLinkedWithdrawal()
        {
            // Draught beer on, with withdrawal documents created automatically.
            Start(c => { c.IsUseDraughtBeer = true; c.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak = true; });
            var db = Db<IKegTapAndAmountDbOperations>();
            db.AddTap("Tap 1");
            // Lager's keg goes on Tap 1, and the call's result is the tap document's id.
            var keg = db.AddKegOnTap(db.GetAllKegTaps().Single().Id, Lager, MarkCode, DateTime.Now, 24, 30m);
            // Links a withdrawal document to the tap document.
            db.CreateDraughtBeerWithdrawalDocument(MarkCode, DateTime.Now, keg);
            // The tap document is rejected.
            db.UpdateStateDocument(keg, ChestnyZnakDocumentInfoState.CheckNotOk);
            var withdrawals = Db<ICommonMarkDbOperations>();
            // Its withdrawal is cancelled.
            withdrawals.UpdateStateWithdrawalDocument(withdrawals.GetAllWithdrawalDocuments().Single().Id, ChestnyZnakDocumentInfoState.Cancelled);

            Settings(Choose(null, "ShowDraftBeerDocumentsCommand", Op.ShowDraftBeerDocuments), In<IDocumentsInfoViewModel>(window =>
            {
                // Opens the single document.
                window.ShowDocumentInfoCommand.Execute(window.Documents.Single());
                var document = (ISingleDocumentViewModel)window.PopupContent;
                // A rejected document with a cancelled withdrawal can be recreated.
                Assert.True(document.CanRecreate);
                // Recreate, then Yes to its question.
                document.RecreateCommand.Execute(null);
                ((ViewModels.Interfaces.Message.IYesNoMessageViewModel)document.PopupContent).YesCommand.Execute(null);
            }));

            // A new tap document exists alongside the rejected one.
            var recreated = db.GetAllDocuments().Single(d => d.Id != keg);
            // The new withdrawal, in state New, is linked to the recreated document.
            Assert.Equal(recreated.Id, withdrawals.GetAllWithdrawalDocuments().Single(w => w.State == ChestnyZnakDocumentInfoState.New).ConnectToTapDocumentId);
        }

        [Theory]
        [InlineData(null, "OpenForBottlingCommand", Op.OpenForBottling, "OpenForBottlingViewModel")]
        [InlineData(null, "InventariseLeftOversCommand", Op.InventariseStrongAlcoholLeftOvers, "InventarisationViewModel")]
        [InlineData(null, "ShowWithdrawalDocumentsCommand", Op.ShowWithdrawalDocuments, "DocumentsInfoViewModel")]
        [InlineData(null, "ShowCommonMarkSalesInfoCommand", Op.ShowCommonMarkSalesInfo, "CommonMarkSalesInfoViewModel")]
        [InlineData("PackedBeerAlcoholSettingsCommand", "ShowPackedBeerMarkSalesInfoCommand", Op.ShowPackedBeerMarkSalesInfo, "PackedBeerMarkSalesInfoViewModel")]
        public void WindowOperation_OpensItsViewModel(string page, string command, Op operation, string viewModel)
        {
            // Defaults only.
            Start();

            Settings(Choose(page, command, operation));

            // Shown[1] is the window the operation opened.
            Assert.Equal(viewModel, Windows.Shown[1].GetType().Name);
            // Opening a window raises no host popup.
            Assert.Empty(Host.ViewManager.Popups);
            // Shown windows: settings, the operation's window, and the reopened settings window.
            Assert.Equal(3, Windows.Shown.Count);
        }
    }
}
