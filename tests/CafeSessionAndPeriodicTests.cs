using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Managers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Managers;
using Brarovo.Front.Api.Data.DataTransferObjects;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Host;
using Xunit;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// The cafe session's opening and closing (job 6) and one pass of each periodic manager
    /// (job 7) on a running main terminal. A pass is called directly on the plug-in's own manager
    /// (from its container) or on one built as the plug-in builds it, instead of waiting for the
    /// manager's timer.
    /// </summary>
    [Collection("Container")]
    public sealed class CafeSessionAndPeriodicTests : IClassFixture<TestCertificate>, IDisposable
    {
        /// <summary>
        /// One instance comes from the class fixture and is shared by every test of the class;
        /// tests copy its Model name and expiration date into the config.
        /// </summary>
        private readonly TestCertificate certificate;
        /// <summary>
        /// Set only by Start; it stays null in a test that never starts a terminal, which is why
        /// Dispose uses null-conditional calls.
        /// </summary>
        private RunningTerminal terminal;
        private StandInServer markingService;

        public CafeSessionAndPeriodicTests(TestCertificate certificate) => this.certificate = certificate;

        public void Dispose()
        {
            terminal?.Dispose();
            markingService?.Dispose();
        }

        /// <summary>
        /// configure runs after the defaults are set, so a test can override FsrarId or UtmAddress.
        /// Tests use beforeStart to seed host data, such as EGAIS marks, products and nomenclature
        /// rows, before the plug-in comes up.
        /// </summary>
        private RunningTerminal Start(Action<Config> configure, Action<RunningTerminal> beforeStart = null)
        {
            // The transport module is not reached in these tests: pure portions are not sold.
            var config = new Config(true) { FsrarId = RunningTerminal.FsrarId, UtmAddress = "http://127.0.0.1:9/" };
            configure(config);
            return terminal = new RunningTerminal(config, beforeStart);
        }

        private static T Resolve<T>() => RunningTerminal.Resolve<T>();

        /// <summary>
        /// The result is "C" plus 32 uppercase hex digits (33 characters), padded with '0' to 68
        /// characters. A fresh Guid per call keeps stamps unique across tests that share a
        /// container.
        /// </summary>
        private static string Stamp() => ("C" + Guid.NewGuid().ToString("N").ToUpperInvariant()).PadRight(68, '0');

        /// <summary>
        /// Registers the stamp as an opened bottle of the terminal's vodka bottle at the given time
        /// and volume in litres, and returns the stamp so tests can look it up later.
        /// </summary>
        private string OpenBottle(DateTime opened, decimal litres = 0.7m)
        {
            var stamp = Stamp();
            Resolve<IOpenForBottlingDbOperations>().AddOpenForBottling(terminal.VodkaBottle.Id, terminal.VodkaBottle.Name, new List<string> { stamp }, null, opened, litres);
            return stamp;
        }

        /// <summary>
        /// Keeps only the host calls recorded as AddEgaisMarkStatusIntoQueue and flattens their
        /// Data into (stamp, status) pairs. The cast throws InvalidCastException if a call records
        /// Data of another shape.
        /// </summary>
        private IEnumerable<(string Stamp, ExciseStatus Status)> QueuedStatuses() =>
            terminal.Host.EgaisCalls.Where(c => c.Kind == nameof(TerminalHost.AddEgaisMarkStatusIntoQueue))
                .SelectMany(c => (IReadOnlyList<(string, string, ExciseStatus Status, DateTime)>)c.Data).Select(d => (d.Item1, d.Status));

        [Fact]
        public void CafeSession_OpeningWarnsOfTheExpiringCertificate_ClosingWritesOffTheCocktailsVolume()
        {
            // The stamp is added to the host's EGAIS marks with the value 700 before start, and is
            // opened as a 0.7 l bottle after start, so the closing write-off has a bottle to draw
            // from.
            var stamp = Stamp();
            Start(c =>
            {
                c.IsUseStrongAlcohol = true;
                c.IsCocktailsByTechCard = true;
                c.CertificateName = certificate.Model.Name;
                c.CertificateExpiration = certificate.Model.ExpirationDate;
            }, t => t.Host.EgaisMarks.Add(new EgaisMark(stamp, RunningTerminal.FsrarId, t.VodkaBottle.Id, 700)));
            Resolve<IOpenForBottlingDbOperations>().AddOpenForBottling(terminal.VodkaBottle.Id, terminal.VodkaBottle.Name, new List<string> { stamp }, null, DateTime.Now, 0.7m);

            // The start warned once already.
            var before = terminal.Host.Messages.Count;
            // The count taken just before opening the session isolates the session's own warning
            // from the one given at start: exactly one new message must appear.
            terminal.Host.OpenCafeSession();
            var warning = Assert.Single(terminal.Host.Messages.Skip(before));
            Assert.Equal(("Warning", UIResources.NotificationDraftAlcoholPluginName), (warning.Kind, warning.Title));
            // Only the text before the first '{' of the format string is compared, because the
            // placeholders are filled with certificate data.
            Assert.StartsWith(UIResources.CommonCertificateSoonExpire.Split('{')[0], warning.Text);

            var hall = new RestaurantSection("Hall");
            var order = terminal.Host.CreateOrder(new Table(hall, 3));
            terminal.Host.OpenOrder(order.Id);
            terminal.Host.AddItem(order.Id, terminal.Cocktail.Id, 2);
            // Selling two cocktails by tech card makes the session's closing write off their
            // volume from the opened stamp.
            terminal.Host.PayOrder(order.Id);
            terminal.Host.CloseCafeSession();

            // One write-off event is expected, titled with the FSRAR id, with a text of the form
            // "stamp: volume". All order sale data must then be marked as sent, and closing must
            // add no message.
            var act = Assert.Single(terminal.Host.EgaisCalls, c => c.Kind == nameof(TerminalHost.AddEgaisMarkEventForCocktailsVolume));
            Assert.Equal((RunningTerminal.FsrarId, stamp + ": 80"), (act.Title, act.Text));
            Assert.All(Resolve<IOrderSaleDataDbOperations>().GetAllOrderSaleData(), d => Assert.True(d.IsSentToServer));
            Assert.Equal(before + 1, terminal.Host.Messages.Count);
        }

        [Fact]
        public void ExchangePass_CreatesTheConnectedKegsDocumentInTheMarkingService_TheNextPassFindsItChecked()
        {
            markingService = new StandInServer("ChestnyZnakServer");
            Start(c =>
            {
                c.IsUseDraughtBeer = true;
                c.Inn = "7700000000";
                c.Kpp = "770001001";
                c.CertificateName = certificate.Model.Name;
                c.CertificateExpiration = certificate.Model.ExpirationDate;
                c.ChestnyZnakAddressV3 = markingService.Url + "api/v3/true-api";
                c.ChestnyZnakAddressV4 = markingService.Url + "api/v4/true-api";
            });
            // The plug-in's own exchange manager. Its background exchange makes a pass at the
            // start; the keg is connected after that pass, so only the passes below see it.
            var exchange = Resolve<IChestnyZnakExchangeManager>();
            // This reads a private field through reflection. If the field is renamed, GetField
            // returns null and the next line fails with NullReferenceException instead of waiting.
            var backgroundPass = typeof(ChestnyZnakExchangeManager).GetField("lastBackgroundProcessing", BindingFlags.NonPublic | BindingFlags.Instance);
            // The condition is false while the field is still null or its task is running. The
            // wait ends only after the start-up pass has finished, so that pass cannot see the keg
            // added below.
            RunningTerminal.WaitFor(() => (backgroundPass.GetValue(exchange) as Task)?.IsCompleted == true);
            var kegs = Resolve<IKegTapAndAmountDbOperations>();
            kegs.AddTap("Tap 1");
            kegs.AddKegOnTap(kegs.GetAllKegTaps().Single().Id, terminal.BeerKeg.Id, RunningTerminal.KegMark, DateTime.Now, 48, 30m);

            exchange.SendSelectedDocuments();
            Assert.Equal(ChestnyZnakDocumentInfoState.CheckState, kegs.GetAllDocuments().Single().ChestnyZnakState);
            exchange.SendSelectedDocuments();

            var document = kegs.GetAllDocuments().Single();
            Assert.Equal(ChestnyZnakDocumentInfoState.CheckOkState, document.ChestnyZnakState);
            Assert.NotNull(document.ChestnyZnakDocumentId);
        }

        [Fact]
        public void BeerWriteOffPass_ActsCheckedKegDocumentsInEgais()
        {
            Start(c =>
            {
                c.IsUseDraughtBeer = true;
                c.IsSendKegBeerEgaisWriteOffActs = true;
            });
            var kegs = Resolve<IKegTapAndAmountDbOperations>();
            kegs.AddTap("Tap 1");
            var documentId = kegs.AddKegOnTap(kegs.GetAllKegTaps().Single().Id, terminal.BeerKeg.Id, RunningTerminal.KegMark, DateTime.Now, 48, 30m);
            // Marking the document CheckOk by hand stands for a finished marking-service check.
            // Only such documents are expected to be acted in EGAIS by the pass below.
            kegs.UpdateStateDocument(documentId, ChestnyZnakDocumentInfoState.CheckOk);

            Resolve<ICreationBeerEgaisWriteOffActsManager>().CheckForEgaisSelectedDraughtBeerDocuments();

            var act = Assert.Single(terminal.Host.EgaisCalls, c => c.Kind == nameof(TerminalHost.AddEgaisMarkEventForBeer));
            // The expected text "keg id: 30" traces back to the 30m passed to AddKegOnTap above.
            // After a successful act, the document's EGAIS state becomes CreationCompletedInEgais.
            Assert.Equal((RunningTerminal.FsrarId, $"{terminal.BeerKeg.Id}: 30"), (act.Title, act.Text));
            Assert.Equal(EgaisSendState.CreationCompletedInEgais, kegs.GetAllDocuments().Single().EgaisSendState);
        }

        [Fact]
        public void PackedBeerWriteOffPass_SaleTheHostRefusesByTheBottlesId_IsLeftForResending()
        {
            var ale = new Product("Pale ale 0.45", 180m);
            var aleBottle = new Product("Pale ale bottle 0.45 l");
            Start(c => c.IsUsePackedBeer = true, t =>
            {
                t.Host.Products.AddRange(new[] { ale, aleBottle });
                // The nomenclature row ties the bottle product to the ale (its menu item) with a
                // volume of 0.45. The sale below is recorded for ale.Id, while the host's refusal
                // names aleBottle.Id.
                t.Host.Nomenclature.Add(new AlcoholMarkingProduct(aleBottle.Id, "P-1", "Pale ale", ale.Id, null, 0.45m, null, null, "PACKED_BEER"));
            });
            var sales = Resolve<IPackedBeerMarkSaleDbOperations>();
            sales.CreatePackedBeerMarkSales(ale.Id, DateTime.Now, Guid.NewGuid(), "1", 1);
            // The host refuses the write-off, naming the bottle it was sent for.
            var host = new HostDouble<IPluginOperations>();
            // Every write-off call to this host double throws BeerRefused, so the pass meets a
            // refusal on its only sale.
            host.Answers[nameof(IPluginOperations.AddEgaisMarkEventForBeer)] = _ => throw new BeerRefused(aleBottle.Id);
            var deps = new HostDouble<ICreationBeerEgaisWriteOffActsManagerDependencies>();
            // Property reads reach the double under their accessor names ("get_" plus the property
            // name), so each dependency is answered with a Lazy. Most come from the running
            // plug-in's container; the sales store and the refusing host come from this test.
            deps.Answers["get_Log"] = _ => new Lazy<ILogAlcoholMarkingPlugin>(Resolve<ILogAlcoholMarkingPlugin>);
            deps.Answers["get_ConfigService"] = _ => new Lazy<IConfigService>(Resolve<IConfigService>);
            deps.Answers["get_KegTapAndAmountDbOperations"] = _ => new Lazy<IKegTapAndAmountDbOperations>(Resolve<IKegTapAndAmountDbOperations>);
            deps.Answers["get_PackedBeerMarkSaleDbOperations"] = _ => new Lazy<IPackedBeerMarkSaleDbOperations>(() => sales);
            deps.Answers["get_PluginOperations"] = _ => new Lazy<IPluginOperations>(() => host.Object);

            // Built directly rather than resolved, so the pass runs against this test's
            // dependencies and not the plug-in's registered manager.
            new CreationBeerEgaisWriteOffActsManager(deps.Object, false).CreatePackedBeerEgaisWriteOffActs();

            Assert.Contains(host.Calls, c => c.Member == nameof(IPluginOperations.AddEgaisMarkEventForBeer));
            // Not acted: the sale is sent again on the next pass.
            Assert.Equal(EgaisSendState.DataBase, sales.GetAllPackedBeerMarkSales().Single().EgaisSendState);
        }

        /// <summary>The host's refusal; serializable, as an exception must be to leave a HostDouble under Mono.</summary>
        [Serializable]
        private sealed class BeerRefused : EgaisDataBeerException
        {
            /// <summary>
            /// The refusal lists one product, the bottle's id, with a null quantity.
            /// </summary>
            public BeerRefused(Guid productId) : base("No EGAIS data.", new List<(Guid, decimal?)> { (productId, null) })
            {
            }
        }

        [Fact]
        public void CleanUpPass_RemovesBottlesGoneLongAgo_AndReportsThemToEgaisAsPendingForSale_NotOnceDisposed()
        {
            Start(c => c.IsUseStrongAlcohol = true);
            var bottles = Resolve<IOpenForBottlingDbOperations>();
            // Both bottles are 400 days old. Only this one is marked unavailable in both UTM and
            // front, so only it qualifies for removal.
            var gone = OpenBottle(DateTime.Now.AddDays(-400));
            bottles.UpdateExciseStampsAvailabilityInUtm(new[] { gone }, false);
            bottles.UpdateExciseStampsAvailabilityInFront(new[] { gone }, false);
            var open = OpenBottle(DateTime.Now.AddDays(-400));
            // A pass the timer starts after the manager is disposed (Mono's timer allows it) removes nothing.
            var stopped = new CleanAlcoholMarkingPluginDbManager(new CleanAlcoholMarkingPluginDbManagerDependencies(), false);
            // Disposing first and then calling StartDeletingEntities mimics a late timer tick;
            // both bottles must still be there afterwards.
            stopped.Dispose();
            stopped.StartDeletingEntities();
            Assert.Equal(2, bottles.GetAllOpenForBottlingProducts().Count);

            // A live manager's pass removes only the gone bottle and queues PENDINGFORSALE for its
            // stamp. The bottle that is still open survives.
            new CleanAlcoholMarkingPluginDbManager(new CleanAlcoholMarkingPluginDbManagerDependencies(), false).StartDeletingEntities();

            Assert.Equal(new[] { open }, bottles.GetAllOpenForBottlingProducts().Select(b => b.ExciseStamp));
            Assert.Contains((gone, ExciseStatus.PENDINGFORSALE), QueuedStatuses());
        }

        [Fact]
        public void VolumeCheckPass_ReportsOpenOrdersTheOpenBottlesCannotServe()
        {
            Start(c => c.IsUseStrongAlcohol = true);
            // A 0.03 l bottle cannot cover the vodka portion of the open order created next, so
            // the volume check must report it.
            OpenBottle(DateTime.Now, 0.03m);
            terminal.Order(terminal.Vodka);

            // One pass is run by hand with a null state argument. The using block disposes the
            // manager afterwards so that its timer does not keep running after the test.
            using (var manager = new AlcoholVolumeCheckManager(new AlcoholVolumeCheckManagerDependencies(), new AlcoholVolumeChecker(new AlcoholVolumeCheckerDependencies())))
                manager.CheckAlcoholVolume(null);

            Assert.Contains(terminal.Host.Messages, m => m.Kind == "Error" && m.Text == UIResources.NotificationVolumeInOrdersTerminal);
        }

        [Fact]
        public void SaleTimePass_WarnsOfOpenOrdersWithStrongAlcoholBeforeTheSaleTimeEnds()
        {
            Start(c =>
            {
                c.IsUseStrongAlcohol = true;
                c.IsNeedStrongAlcoholSaleByTimeControl = true;
            });
            var order = terminal.Order(terminal.Vodka);
            var config = Resolve<IConfigService>().GetConfig();
            // Half an hour before the default end of sale, 22:00.
            var now = DateTime.Today.AddHours(21.5);

            ((StrongAlcoholSaleByTimeManager)Resolve<IStrongAlcoholSaleByTimeManager>()).ShowNotificationByTime(config, now);

            // (The manager's own loop may warn too, when the test runs shortly before 22:00.)
            Assert.Contains(terminal.Host.Messages, m => m.Kind == "Warning" &&
                m.Text == string.Format(UIResources.StrongAlcoholItemsFoundInOrder, "22:00", "00:30:00", order.Number));
        }

        [Fact]
        public void NomenclatureSyncPass_LoadsTheOfficesNewRowsAfterAProductChange()
        {
            Start(c => c.IsUseStrongAlcohol = true);
            var whisky = new Product("Whisky 50 ml", 500m);
            terminal.Host.Products.Add(whisky);
            // The office row maps a new product id to the whisky menu item with a volume of 0.05.
            // It exists only on the host until a sync loads it.
            terminal.Host.Nomenclature.Add(new AlcoholMarkingProduct(Guid.NewGuid(), "W-1", "Whisky 0.7", whisky.Id, null, 0.05m, null, null, "LIQUOR"));
            terminal.Host.ChangeProduct(whisky);
            var manager = (NomenclatureSynchronizationManager)Resolve<INomenclatureSynchronizationManager>();
            // As if the wait after the change and the period since the start's load were over.
            manager.lastProductChangedEventTime = DateTime.Now.AddMinutes(-5);
            manager.lastSyncTime = DateTime.Now.AddHours(-1);

            manager.RunSyncIteration();

            Assert.Contains(whisky.Id, Resolve<IOpenForBottlingDbOperations>().GetStrongAlcoholMenuItemProductInfos().Select(p => p.MenuItemId));
            // After the load, the whisky is a strong-alcohol menu item and the pending-update flag
            // has been cleared.
            Assert.False(manager.isNeedUpdate);
        }

        [Fact]
        public void DraftLockWatcherPass_TellsTheInventarisationItLostTheLockToAnotherTerminal()
        {
            Start(c => c.IsUseStrongAlcohol = true);
            var drafts = Resolve<IInventarisationDraftDbOperations>();
            // The second terminal of the host's group plays the other terminal that takes the
            // lock.
            var other = terminal.Host.Group.Terminals[1].Id;
            drafts.TryAcquireInventarisationDraftLock(terminal.Host.Terminal.Id, "Admin");
            var watcher = (InventarisationDraftLockWatcher)Resolve<IInventarisationDraftLockWatcher>();
            var owners = new List<Guid?>();
            // Lock-owner changes are collected through owners.Add. This terminal already holds the
            // lock, so the first check must report nothing.
            watcher.Start(terminal.Host.Terminal.Id, owners.Add, null, null);
            try
            {
                watcher.CheckLockOwnerOnce();
                Assert.Empty(owners);
                // Meanwhile the lock went to another terminal (released here, taken there).
                drafts.ReleaseInventarisationDraftLockIfOwnedBy(terminal.Host.Terminal.Id);
                Assert.Equal(InventarisationDraftLockAcquireStatus.Acquired, drafts.TryAcquireInventarisationDraftLock(other, "Waiter"));

                watcher.CheckLockOwnerOnce();
            }
            finally
            {
                // Stop runs in finally so that a failed assertion does not leave the watcher
                // running into later tests.
                watcher.Stop();
            }

            // Exactly one report is expected, naming the other terminal, which means only the
            // change of owner was reported.
            Assert.Equal(new Guid?[] { other }, owners);
        }
    }
}
