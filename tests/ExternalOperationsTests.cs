/*
 * Calls the plug-in's external operations the way a secondary terminal would: the caller classes
 * for the DB, the config and the nomenclature sync send requests through the host's external-call
 * path to a RunningTerminal acting as the main terminal. Each test writes through a caller, then
 * reads the result back through the caller and also straight from the main terminal's registered
 * services, so both the request and the answer are checked. Start builds the main terminal with
 * draught beer and strong alcohol on; the last test instead starts a secondary TerminalHost whose
 * main terminal never runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.DataTransferObjects;
using Brarovo.Front.Api.Host;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// The external operations a main terminal serves (job 8), one test a family. The plug-in
    /// keeps one static container, so one plug-in runs per process: the main terminal's. A
    /// secondary terminal's callers (the classes its plug-in puts in place of the DB, the config
    /// and the nomenclature sync) are made here and reach the main terminal's registered
    /// operations through the host's external-call path, every request and answer serialized.
    /// </summary>
    [Collection("Container")]
    public sealed class ExternalOperationsTests : IDisposable
    {
        /// <summary>
        /// Set by Start; it stays null in the test that never starts a main terminal, hence the
        /// null-conditional calls in Dispose.
        /// </summary>
        private RunningTerminal terminal;
        private TerminalHost secondary;
        private readonly string secondaryFolder = Path.Combine(Path.GetTempPath(), "amp-secondary-" + Guid.NewGuid().ToString("N"));
        private readonly DbExternalOperationsCaller db = new DbExternalOperationsCaller(new DbExternalOperationsCallerDependencies());

        public void Dispose()
        {
            terminal?.Dispose();
            secondary?.StopPlugin();
            // The static container is emptied last, after both terminals are stopped, so the next
            // test in the collection starts with no registrations.
            ContainerService.Instance.Dispose();
            try { Directory.Delete(secondaryFolder, true); } catch (IOException) { }
        }

        private RunningTerminal Start(Action<Config> configure = null)
        {
            var config = new Config(true) { FsrarId = RunningTerminal.FsrarId, UtmAddress = "http://127.0.0.1:9/", IsUseDraughtBeer = true, IsUseStrongAlcohol = true };
            // The test's changes are applied before RunningTerminal is built, so the terminal
            // starts with them.
            configure?.Invoke(config);
            return terminal = new RunningTerminal(config);
        }

        /// <summary>
        /// The group's second terminal; the tests use its id as the secondary's identity for saves
        /// and locks.
        /// </summary>
        private Guid SecondaryId => terminal.Host.Group.Terminals[1].Id;

        [Fact]
        public void TapsAndKegs_AreAddedConnectedAndDisconnectedOnTheMainTerminal()
        {
            Start();

            db.AddTap("Tap 1");
            var tap = db.GetAllKegTaps().Single();
            db.AddKegOnTap(tap.Id, terminal.BeerKeg.Id, RunningTerminal.KegMark, DateTime.Now, 48, 30m);

            // Read on the main terminal directly: the tap name, the keg's product and its volume
            // of 30 show that the caller's writes landed there.
            var main = RunningTerminal.Resolve<IKegTapAndAmountDbOperations>().GetAllKegTaps().Single();
            Assert.Equal(("Tap 1", terminal.BeerKeg.Id, (decimal?)30m), (main.Name, main.ProductId.Value, main.Volume));
            Assert.Equal(RunningTerminal.KegMark, db.GetTapById(tap.Id).CommodityMark);
            db.RemoveKegFromTap(tap.Id);
            // Removing the keg leaves the tap in place with no product.
            Assert.Null(db.GetAllKegTaps().Single().ProductId);
        }

        [Fact]
        public void Documents_OfAConnectedKegAndAWithdrawal_AreFoundOnTheMainTerminal()
        {
            Start();
            db.AddTap("Tap 1");
            var kegDocument = db.AddKegOnTap(db.GetAllKegTaps().Single().Id, terminal.BeerKeg.Id, RunningTerminal.KegMark, DateTime.Now, 48, 30m);

            db.CreateDraughtBeerWithdrawalDocument(RunningTerminal.KegMark, DateTime.Now, kegDocument);

            var found = Assert.Single(db.GetDocumentsByCommodityMark(new[] { RunningTerminal.KegMark }));
            // No exchange has run, so the keg document found by its mark is still in CreateState.
            Assert.Equal((kegDocument, ChestnyZnakDocumentInfoState.CreateState), (found.Id, found.ChestnyZnakState));
            var withdrawal = Assert.Single(db.GetAllWithdrawalDocuments());
            // The withdrawal refers to the keg document by the id AddKegOnTap returned.
            Assert.Equal(kegDocument, withdrawal.ConnectToTapDocumentId);
            Assert.Equal(kegDocument, RunningTerminal.Resolve<IKegTapAndAmountDbOperations>().GetAllDocuments().Single().Id);
        }

        [Fact]
        public void OpenForBottling_TheBottleOpenedOnASecondaryServesUntilItsVolumeIsBlocked()
        {
            Start();
            // Excise stamps in these tests are 68 characters long.
            var stamp = "S".PadRight(68, '7');

            db.AddOpenForBottling(terminal.VodkaBottle.Id, terminal.VodkaBottle.Name, new List<string> { stamp }, "4600000000003", DateTime.Now, 0.7m);

            Assert.True(db.IsEnoughVolume(terminal.VodkaBottle.Id, stamp, 0.05m, false));
            // 0.68 of the 0.7 bottle is blocked for closed orders, leaving 0.02, which is less
            // than the 0.05 asked for in the next check.
            db.BlockStrongAlcoholClosedOrderVolumes(new[] { (stamp, 0.68m) }, DateTime.Now);
            Assert.False(db.IsEnoughVolume(terminal.VodkaBottle.Id, stamp, 0.05m, false));
            var bottle = RunningTerminal.Resolve<IOpenForBottlingDbOperations>().GetAllOpenForBottlingProducts().Single();
            Assert.Equal((stamp, 0.68m), (bottle.ExciseStamp, bottle.VolumeInClosedOrder.Value));
        }

        [Fact]
        public void ExciseStampsMarkedSentToServer_AreReadBackSentOverTheWire()
        {
            Start();
            var stamp = "S".PadRight(68, '6');
            db.AddOpenForBottling(terminal.VodkaBottle.Id, terminal.VodkaBottle.Name, new List<string> { stamp }, "4600000000003", DateTime.Now, 0.7m);

            // Written through the caller and read back through it, so the flag crosses the wire in
            // both directions.
            db.UpdateExciseStampsIsSentToServer(new[] { stamp }, true);

            Assert.True(db.GetAllOpenForBottlingProducts().Single().IsSentToServer);
        }

        [Fact]
        public void PackedBeerSales_OfAnOrderAreRemovedUntilSentToEgais()
        {
            Start();
            // Each of the three orders gets two sales; only the sent order's sales are then marked
            // CreationCompletedInEgais.
            var (unsent, other, sent) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            var sales = RunningTerminal.Resolve<IPackedBeerMarkSaleDbOperations>();
            foreach (var orderId in new[] { unsent, other, sent })
            {
                sales.CreatePackedBeerMarkSales(terminal.Beer.Id, DateTime.Now, orderId, "1", 2);
            }
            sales.UpdateBeerMarkSaleEgaisSendState(sales.GetAllPackedBeerMarkSales().Where(s => s.OrderId == sent).Select(s => s.Id).ToList(), EgaisSendState.CreationCompletedInEgais);

            db.RemovePackedBeerMarksByOrderId(unsent);
            // Sales already completed in EGAIS are refused, and the failure reaches the caller as
            // an exception.
            Assert.ThrowsAny<Exception>(() => db.RemovePackedBeerMarksByOrderId(sent));

            // OrderBy puts false before true, so the other order's two rows come before the sent
            // order's two; the unsent order's rows are gone.
            Assert.Equal(new[] { other, other, sent, sent }, sales.GetAllPackedBeerMarkSales().Select(s => s.OrderId).OrderBy(id => id == sent));
        }

        [Fact]
        public void OrderSaleData_IsWrittenUpdatedAndRemovedOnTheMainTerminal()
        {
            Start();
            var orderId = Guid.NewGuid();
            var sale = new OrderSaleDataEntityItem
            {
                Id = Guid.NewGuid(), OrderId = orderId, ProductId = terminal.VodkaBottle.Id, MenuItemId = terminal.Vodka.Id,
                ExciseStamp = "S".PadRight(68, '8'), ChequeDate = DateTime.Now, ClosedVolume = 100
            };

            db.AddOrderSaleData(new[] { sale });
            // The tuple's second item becomes ClosedVolume: 100 goes to 50, as read on the main
            // terminal below.
            db.UpdateOrderSaleData(new[] { (sale.Id, 50, 0) });

            Assert.Equal(50, RunningTerminal.Resolve<IOrderSaleDataDbOperations>().GetOrderSaleData(orderId).Single().ClosedVolume);
            Assert.Equal(sale.ExciseStamp, db.GetOrderSaleData(orderId).Single().ExciseStamp);
            db.RemoveOrderSaleData(new[] { sale.Id });
            Assert.Empty(db.GetAllOrderSaleData());
        }

        [Fact]
        public void Config_IsReadFromAndSavedToTheMainTerminal()
        {
            Start(c => c.Inn = "7700000000");
            var config = new ConfigExternalOperationsCaller(new ConfigExternalOperationsCallerDependencies());

            var read = config.GetConfig();
            Assert.Equal("7700000000", read.Inn);
            read.Kpp = "770001001";
            // Saved in the secondary's name; the changed Kpp must then be visible in the main
            // terminal's own config service.
            config.SaveConfig(read, (SecondaryId, false));

            Assert.Equal("770001001", RunningTerminal.Resolve<IConfigService>().GetConfig().Kpp);
        }

        [Fact]
        public void Nomenclature_IsLoadedOnTheMainTerminalAndItsRowsSwitchedOff()
        {
            Start();
            var whisky = new Product("Whisky 50 ml", 500m);
            terminal.Host.Products.Add(whisky);
            terminal.Host.Nomenclature.Add(new AlcoholMarkingProduct(Guid.NewGuid(), "W-1", "Whisky 0.7", whisky.Id, null, 0.05m, null, null, "LIQUOR"));

            // The expected 4 is the three menu-item rows the terminal already has, as the JSON
            // test lists them, plus the whisky.
            Assert.Equal(4, new NomenclatureSynchronizationOperationsCaller(new NomenclatureSynchronizationOperationsCallerDependencies()).LoadNomenclature());

            var row = db.GetAllMenuItemProductInfos().Single(p => p.MenuItemId == whisky.Id);
            // Switched off through the caller, the whisky's row must show IsUse false in the main
            // terminal's strong-alcohol list.
            db.UpdateMenuItemProductInfosIsUse(new[] { (row.Id, false) });
            Assert.False(RunningTerminal.Resolve<IOpenForBottlingDbOperations>().GetStrongAlcoholMenuItemProductInfos().Single(p => p.MenuItemId == whisky.Id).IsUse);
        }

        [Fact]
        public void InventarisationLock_TakenByASecondary_IsRenewedForItAndRefusedToTheMainTerminal()
        {
            Start();

            // The lock is taken in the secondary's name; only that owner may renew it, so the main
            // terminal's own renewal is refused.
            Assert.Equal(InventarisationDraftLockAcquireStatus.Acquired, db.TryAcquireInventarisationDraftLock(SecondaryId, "Waiter"));

            Assert.Equal(SecondaryId, db.GetInventarisationDraftLock().TerminalId);
            Assert.True(db.RenewInventarisationDraftLock(SecondaryId, true));
            Assert.False(RunningTerminal.Resolve<IInventarisationDraftDbOperations>().RenewInventarisationDraftLock(terminal.Host.Terminal.Id, true));
        }

        [Fact]
        public void JsonOperations_AnswerUsageFlagsTapsAndNomenclatureAsJson()
        {
            Start();
            RunningTerminal.Resolve<IKegTapAndAmountDbOperations>().AddTap("Tap 1");
            // Calls the host directly with the plug-in's module id and an empty payload, and
            // decodes the UTF-8 JSON reply.
            string Call(string operation) =>
                Encoding.UTF8.GetString(terminal.Host.CallExternalOperation(AlcoholMarkingPlugin.ModuleId, "AlcoholMarkingPlugin", operation, new byte[0]));

            var flags = JObject.Parse(Call("GetMarkingUsageFlagsJson"));
            // Start switched draught beer and strong alcohol on; packed beer and common mark were
            // not set and come back false.
            Assert.Equal((true, true, false, false), ((bool)flags["IsUseDraughtBeer"], (bool)flags["IsUseStrongAlcohol"], (bool)flags["IsUsePackedBeer"], (bool)flags["IsUseCommonMark"]));
            Assert.Equal("Tap 1", (string)Assert.Single(JArray.Parse(Call("GetAllKegTapsJson")))["Name"]);
            Assert.Equal(new[] { terminal.Beer.Id, terminal.Vodka.Id, terminal.Cocktail.Id }.OrderBy(i => i),
                JArray.Parse(Call("GetAllMenuItemProductInfosJson")).Select(p => (Guid)p["MenuItemId"]).OrderBy(i => i));
        }

        [Fact]
        public void SecondaryWhoseMainTerminalDoesNotAnswer_GetsANetworkProblemFromItsCallers()
        {
            // The main terminal Bar is only a group member and is never started, so nothing
            // answers the secondary's calls.
            var main = new Terminal("Bar");
            var hall = new Terminal("Hall");
            secondary = new TerminalHost(hall, new TerminalsGroup("Cafe", main, hall), Path.Combine(secondaryFolder, "data"), Path.Combine(secondaryFolder, "configs"))
            {
                Users = { new User("Waiter", "2222") },
                Transport = new InProcessTransport()
            };
            secondary.StartPlugin<AlcoholMarkingPlugin>();
            // Waits until the plug-in's ping of the main terminal has failed before any call is
            // made.
            RunningTerminal.WaitFor(() => secondary.Log.Lines.Any(l => l.Contains("Error while ping main terminal")));

            var error = Assert.Throws<ExternalCallException>(() => db.GetAllKegTaps());

            // The caller turns the missing executor into the NetworkProblemError message and logs
            // the underlying reason, and the plug-in adds no menu buttons.
            Assert.Equal(UIResources.NetworkProblemError, error.Message);
            Assert.Contains(secondary.Log.Lines, l => l.Contains("ExternalOperationCallingException while calling: GetAllKegTaps. Reason: ExecutorNotPresent"));
            Assert.Empty(secondary.PluginMenuButtons);
        }
    }
}
