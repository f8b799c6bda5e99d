using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.DataTransferObjects;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Host;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// Order tracking (job 4) and the cheque task processor (job 5) as the host runs them: the
    /// cashier's actions on a main terminal, with the transport-module stand-in behind the
    /// strong alcohol.
    /// </summary>
    [Collection("Container")]
    public sealed class OrderAndChequeTests : IDisposable
    {
        private readonly StandInServer utm = new StandInServer("UtmServer",
            "\"" + Path.Combine(StandInServer.Root, "Brarovo.Front.Api.AlcoholMarkingPlugin.Localization", "src", "UIResources.resx") + "\"");
        /// <summary>
        /// Set by Start and null until then, which is why Dispose uses the null-conditional call.
        /// </summary>
        private RunningTerminal terminal;

        public void Dispose()
        {
            terminal?.Dispose();
            utm.Dispose();
        }

        private RunningTerminal Start(Action<Config> configure, Action<RunningTerminal> beforeStart = null)
        {
            // Config(true) is the same constructor HostedPluginTests uses for a fresh config.
            var config = new Config(true) { FsrarId = RunningTerminal.FsrarId, UtmAddress = utm.Url };
            configure(config);
            // Kept in the field so Dispose can stop it even when a test fails midway.
            return terminal = new RunningTerminal(config, beforeStart);
        }

        /// <summary>
        /// Resolved from the plug-in's container on every use, so it is only valid between Start
        /// and Dispose.
        /// </summary>
        private static IKegTapAndAmountDbOperations Kegs => RunningTerminal.Resolve<IKegTapAndAmountDbOperations>();

        /// <summary>Two taps, the keg on the second one.</summary>
        private void ConnectKeg()
        {
            Kegs.AddTap("Tap 1");
            Kegs.AddTap("Tap 2");
            // Only Tap 2 gets the keg. With a single connected keg the order screen asks no tap
            // question, which DraughtBeerAndMarkedGoodsCheque relies on.
            Kegs.AddKegOnTap(Kegs.GetAllKegTaps().Single(t => t.Name == "Tap 2").Id, terminal.BeerKeg.Id, RunningTerminal.KegMark, DateTime.Now, 48, 30m);
        }

        private static IOpenForBottlingDbOperations Bottles => RunningTerminal.Resolve<IOpenForBottlingDbOperations>();

        /// <summary>A 68-character excise stamp, unique to this run.</summary>
        private static string Stamp() => ("V" + Guid.NewGuid().ToString("N").ToUpperInvariant()).PadRight(68, '0');

        /// <summary>A bottle of 700 ml opened for bottling, known to the transport module with its volume.</summary>
        private string OpenBottle()
        {
            // Stamp() gives "V" plus 32 upper-case hex digits (33 characters), padded with zeros
            // to 68, so two calls never share a stamp.
            var stamp = Stamp();
            utm.Post("_admin/stamps", stamp + " 700\n");
            // Stores the same bottle on the plug-in's side: the bottle product, its barcode,
            // opened five minutes ago, 0.7 l. Sales then take 0.05 l per Vodka portion, the volume
            // of its nomenclature row.
            Bottles.AddOpenForBottling(terminal.VodkaBottle.Id, terminal.VodkaBottle.Name, new List<string> { stamp }, "4600000000003", DateTime.Now.AddMinutes(-5), 0.7m);
            return stamp;
        }

        /// <summary>The volumes the plug-in queued as sold in EGAIS: (product, ml, excise stamp, EAN, sum), in this order.</summary>
        private IEnumerable<(Guid, int? Volume, string, string, decimal)> ClosedVolumes() =>
            terminal.Host.EgaisCalls.Where(c => c.Kind == nameof(TerminalHost.AddEventToProcessProductDatasIntoClosed))
                .SelectMany(c => (IReadOnlyList<(Guid, int?, string, string, decimal)>)c.Data);

        /// <summary>
        /// Remaining litres of the one open bottle with that stamp; Single throws if the stamp is
        /// stored twice or not at all. Example: 0.7 opened, one 50 ml portion sold, 0.65 left.
        /// </summary>
        private static decimal Left(string stamp) => Bottles.GetAllOpenForBottlingProducts().Single(b => b.ExciseStamp == stamp).GetAvailableVolume();

        // Order tracking.

        [Fact]
        public void DraughtBeerLine_GetsTheChosenTapsKegAndPortionVolume_AndFollowsItsAmount()
        {
            // Only draught beer is switched on, so no strong-alcohol or GTIN prompt takes the
            // scripted answer.
            Start(c => c.IsUseDraughtBeer = true);
            ConnectKeg();
            Kegs.AddTap("Tap 3");
            // A second keg of the same product on Tap 3, with a mark of its own, so the tap chosen
            // decides which mark the order line gets.
            Kegs.AddKegOnTap(Kegs.GetAllKegTaps().Single(t => t.Name == "Tap 3").Id, terminal.BeerKeg.Id, "0104600000000001215kegB2\u001d93abcd", DateTime.Now, 48, 30m);
            // Answers the tap chooser by the tap's name.
            terminal.Answer("Tap 3");

            var order = terminal.Order(terminal.Beer);

            // The tap chooser is the only popup, and its title names the ordered product.
            var chooser = Assert.Single(terminal.Host.ViewManager.Popups);
            Assert.Equal(string.Format(UIResources.SelectTapFormat, terminal.Beer.Name), chooser.Title);
            // The plug-in tracks the order as JSON under its own key in the order's external data,
            // with one Items entry per order line.
            var item = Assert.Single(JObject.Parse(terminal.ExternalData(order.Id, "AlcoholMarkingPlugin"))["Items"]);
            Assert.Equal(order.LiveItems.Single().Id, (Guid)item["OrderItemId"]);
            Assert.Equal("0104600000000001215kegB2\u001d93abcd", (string)item["CommodityMark"]);
            // 0.5 is the portion volume of the keg's nomenclature row in RunningTerminal.
            Assert.Equal(0.5m, (decimal)item["PortionVolume"]);

            // A changed amount is followed; the tap is not asked again.
            terminal.Host.ChangeAmount(order.Id, order.LiveItems.Single().Id, 3);
            Assert.Equal(3m, (decimal)Assert.Single(JObject.Parse(terminal.ExternalData(order.Id, "AlcoholMarkingPlugin"))["Items"])["Amount"]);
            Assert.Single(terminal.Host.ViewManager.Popups);
        }

        [Fact]
        public void StrongAlcoholLine_BeyondWhatTheOpenBottlesHold_IsWarnedAboutOnTheOrderScreen()
        {
            Start(c => c.IsUseStrongAlcohol = true);
            Bottles.AddOpenForBottling(terminal.VodkaBottle.Id, terminal.VodkaBottle.Name, new List<string> { Stamp() }, null, DateTime.Now, 0.03m);

            terminal.Order(terminal.Vodka);

            var warning = Assert.Single(terminal.Host.ViewManager.Popups);
            // The warning is an OK popup titled with the Warning resource, and it names the
            // bottle's nomenclature name in brackets.
            Assert.Equal((nameof(HostViewManager.ShowOkPopup), UIResources.Warning), (warning.Kind, warning.Title));
            Assert.Contains("[Vodka 0.7]", warning.Text);
        }

        [Fact]
        public void StornoOfAPaidStrongAlcoholOrder_ReturnsThePortionToTheBottleAndTheTransportModule()
        {
            Start(c => c.IsUseStrongAlcohol = true);
            var stamp = OpenBottle();
            var order = terminal.Order(terminal.Vodka);
            // Paying takes one portion: 0.7 − 0.05 = 0.65.
            terminal.Host.PayOrder(order.Id);
            Assert.Equal(0.65m, Left(stamp));

            // A storno with a removal type that writes nothing off.
            var refund = terminal.Host.StornoOrder(order.Id, terminal.NoWriteOff);

            Assert.IsNotType<ErrorResult>(refund.Result);
            Assert.Equal(0.7m, Left(stamp));
            // The EGAIS queue receives the sale's +50 ml and then the storno's −50 ml, in this
            // order.
            Assert.Equal(new int?[] { 50, -50 }, ClosedVolumes().Select(d => d.Volume));
            // After the storno, every stored sale record is back to zero closed volume.
            Assert.All(RunningTerminal.Resolve<IOrderSaleDataDbOperations>().GetAllOrderSaleData(), d => Assert.Equal(0, d.ClosedVolume));
            // No message reached the host, so the storno raised no error.
            Assert.Empty(terminal.Host.Messages);
        }

        [Fact]
        public void StornoOfAStrongAlcoholOrder_ASaleStoredWithoutItsRegister_IsReturnedOnTheRegisterOfItsProduct()
        {
            Start(c => c.IsUseStrongAlcohol = true);
            var stamp = OpenBottle();
            var order = terminal.Order(terminal.Vodka, terminal.Vodka);
            terminal.Host.PayOrder(order.Id);
            // One of the two portions is stored after the other, without the register it was paid on.
            var saleData = RunningTerminal.Resolve<IOrderSaleDataDbOperations>();
            // The two portions were stored as one record of 100 ml.
            var paid = saleData.GetOrderSaleData(order.Id).Single();
            // The record is cut to 50 ml, and a second 50 ml record with no register set is added,
            // so the order still totals 100 ml.
            saleData.UpdateOrderSaleData(new[] { (paid.Id, 50, 0) });
            saleData.AddOrderSaleData(new[]
            {
                new OrderSaleDataEntityItem
                {
                    Id = Guid.NewGuid(), OrderId = order.Id, ProductId = paid.ProductId, MenuItemId = paid.MenuItemId, ExciseStamp = stamp,
                    ChequeDate = paid.ChequeDate, ClosedVolume = 50
                }
            });
            // The bottle's product belongs to the bar, paid on a second register.
            var bar = new CashRegister("KKT-2", "0007654321") { ChequeNumber = 10, SessionNumber = 1 };
            var barPlace = new CookingPlaceType("Bar");
            terminal.Host.CashRegisters.Add(bar);
            terminal.Host.PointsOfSale.Add(new PointOfSale(bar, barPlace));
            // The bottle's product moves to the bar's cooking place after the sale, so a record
            // without a register can only be placed through its product's point of sale.
            terminal.VodkaBottle.CookingPlaceType = barPlace;

            terminal.Host.StornoOrder(order.Id, terminal.NoWriteOff);

            // After the sale's record come the returns, one per register.
            var returns = terminal.Host.EgaisCalls.Where(c => c.Kind == nameof(TerminalHost.AddEventToProcessProductDatasIntoClosed)).Skip(1);
            // Skip(1) drops the sale's own call. Each later call's Text starts, before its first
            // comma, with the register it returns on: first the register the sale was paid on,
            // then the bar's.
            Assert.Equal(new[] { $"register {terminal.Register.SerialNumber}", $"register {bar.SerialNumber}" }, returns.Select(r => r.Text.Split(',')[0]));
            // The bottle was at 0.6 after the 100 ml sale, and two 50 ml returns bring it back to
            // 0.7.
            Assert.Equal(0.7m, Left(stamp));
        }

        // The cheque task processor.

        [Fact]
        public void StrongAlcoholSale_GoesToTheTransportModule_WritesOrderSaleDataAndTakesThePortionFromTheBottle()
        {
            Start(c => c.IsUseStrongAlcohol = true);
            var stamp = OpenBottle();
            var order = terminal.Order(terminal.Vodka, terminal.Vodka);

            // Paying one order yields exactly one cheque.
            var cheque = Assert.Single(terminal.Host.PayOrder(order.Id));

            Assert.IsNotType<ErrorResult>(cheque.Result);
            Assert.Equal(OrderStatus.Closed, cheque.Order.Status);
            // One EGAIS record covers both portions: 2 × 50 = 100 ml, the stamp and barcode from
            // OpenBottle, and the sum 2 × 300 = 600.
            Assert.Equal((terminal.VodkaBottle.Id, (int?)100, stamp, "4600000000003", 600m), Assert.Single(ClosedVolumes()));
            Assert.Equal(new[] { 100 }, RunningTerminal.Resolve<IOrderSaleDataDbOperations>().GetOrderSaleData(order.Id).Select(d => d.ClosedVolume));
            // 0.7 − 0.1 = 0.6 left in the bottle.
            Assert.Equal(0.6m, Left(stamp));
            Assert.Empty(terminal.Host.Messages);
        }

        [Fact]
        public void DraughtBeerAndMarkedGoodsCheque_SalesCarryTheKegMarkInLitresAndTheEnteredGtin()
        {
            Start(c =>
            {
                c.IsUseDraughtBeer = true;
                c.IsUseCommonMark = true;
                c.IsDiscountUseForRounding = false;
            });
            // One keg on two taps gives no tap question, so the single scripted answer goes to the
            // water's GTIN prompt.
            ConnectKeg();
            // The water's GTIN is asked for on the order screen (one keg: no tap to choose).
            terminal.Answer("4600000000010");
            var order = terminal.Order(terminal.Beer, terminal.Water);
            // The first live item is the beer, added first; it becomes two portions.
            terminal.Host.ChangeAmount(order.Id, order.LiveItems.First().Id, 2);

            var sales = Assert.Single(terminal.Host.PayOrder(order.Id)).Task.Sales;

            var beer = sales.Single(s => s.ProductId == terminal.Beer.Id);
            // Two portions of 0.5 l: sold as 1 l at the litre price, the keg's GTIN in tag 2000.
            Assert.Equal((1m, 500m, 500m), (beer.Amount, beer.Price, beer.Sum));
            // The prefix holds the GTIN taken from the keg's mark and 1.0 for the one litre sold.
            // Only the start of the code is compared.
            Assert.StartsWith("###2000:04600000000001|||2108:41|||2110:2|||1023:1.0|||", beer.Ffd12.MarkingCode);
            var water = sales.Single(s => s.ProductId == terminal.Water.Id);
            // The water's code carries the 13-digit GTIN answered on the order screen, zero-padded
            // to 14 digits.
            Assert.StartsWith("###2000:04600000000010|||2108:0|||2110:1|||1023:1|||", water.Ffd12.MarkingCode);
            Assert.Empty(terminal.Host.Messages);
        }

        [Fact]
        public void RefundChequeForOneOfTwoPortions_ReturnsItToTheTransportModule()
        {
            Start(c => c.IsUseStrongAlcohol = true);
            OpenBottle();
            var order = terminal.Order(terminal.Vodka);
            // Two portions are paid: 100 ml.
            terminal.Host.ChangeAmount(order.Id, order.LiveItems.Single().Id, 2);
            terminal.Host.PayOrder(order.Id);

            // Returned with a write-off: the order tracker leaves it to the refund cheque.
            var refund = terminal.Host.ReturnItems(order.Id, new RemovalType("Spoilt", WriteoffType.WriteOff),
                ChequeTransferType.Put, (itemId: order.LiveItems.Single().Id, amount: 1m));

            // The return is paid out as a refund cheque task.
            Assert.True(refund.Task.IsRefund);
            // +100 ml for the sale, then −50 ml for the single portion returned.
            Assert.Equal(new int?[] { 100, -50 }, ClosedVolumes().Select(d => d.Volume));
            // The sale record drops from 100 to 50 ml.
            Assert.Equal(new[] { 50 }, RunningTerminal.Resolve<IOrderSaleDataDbOperations>().GetAllOrderSaleData().Select(d => d.ClosedVolume));
            Assert.Empty(terminal.Host.Messages);
        }

        /// <summary>A packed beer with the host's nomenclature row; marked ones carry their HS code.</summary>
        private Product PackedBeer(RunningTerminal t, bool marked)
        {
            // Only the marked variant carries an HS code.
            var beer = new Product("Pale ale 0.45", 180m) { HsCode = marked ? "2203000000" : null, IsMarked = marked };
            t.Host.Products.Add(beer);
            // A PACKED_BEER nomenclature row with 0.45 as its volume, where the product is its own
            // menu item.
            t.Host.Nomenclature.Add(new AlcoholMarkingProduct(beer.Id, "P-1", "Pale ale", beer.Id, null, 0.45m, null, null, "PACKED_BEER"));
            return beer;
        }

        [Fact]
        public void MarkedPackedBeer_IsLeftToItsScannedCode_AndPaid()
        {
            Product beer = null;
            // Built in beforeStart, so the catalogue and nomenclature already hold the beer when
            // the plug-in starts.
            Start(c => c.IsUsePackedBeer = true, t => beer = PackedBeer(t, marked: true));
            var order = terminal.Order();
            // Added with a scanned marking code, the host's last argument, rather than through
            // Order().
            terminal.Host.AddItem(order.Id, beer.Id, 1, null, "0104600000003010215abc\u001d93AbCd");

            var cheque = Assert.Single(terminal.Host.PayOrder(order.Id));

            // The cheque passes the scanned code on unchanged.
            Assert.Equal("0104600000003010215abc\u001d93AbCd", cheque.Task.Sales.Single().Ffd12.MarkingCode);
            Assert.Empty(terminal.Host.Messages);
        }

        [Fact]
        public void UnmarkedPackedBeer_GetsTheEnteredGtinOnTheOrderScreen_AndItsSaleCarriesIt()
        {
            Product beer = null;
            Start(c => c.IsUsePackedBeer = true, t => beer = PackedBeer(t, marked: false));
            // Answers the GTIN prompt that adding the unmarked beer raises.
            terminal.Answer("4600000003010");

            var order = terminal.Order(beer);
            var cheque = Assert.Single(terminal.Host.PayOrder(order.Id));

            // The 13-digit GTIN answered, zero-padded to 14 digits.
            Assert.StartsWith("###2000:04600000003010|||", cheque.Task.Sales.Single().Ffd12.MarkingCode);
            Assert.Empty(terminal.Host.Messages);
        }

        [Fact]
        public void StornoOfADraughtBeerOrder_IsRefundedWithTheKegMark()
        {
            Start(c =>
            {
                c.IsUseDraughtBeer = true;
                c.IsDiscountUseForRounding = false;
            });
            ConnectKeg();
            // One portion is paid, then reversed by the storno.
            var order = terminal.Order(terminal.Beer);
            terminal.Host.PayOrder(order.Id);

            var refund = terminal.Host.StornoOrder(order.Id, terminal.NoWriteOff);

            Assert.IsNotType<ErrorResult>(refund.Result);
            // The refund's only sale still carries the keg's GTIN prefix.
            Assert.StartsWith("###2000:04600000000001|||2108:41|||2110:4|||", refund.Task.Sales.Single().Ffd12.MarkingCode);
            Assert.Empty(terminal.Host.Messages);
        }

        [Fact]
        public void PartialReturnWithoutWriteOff_ReturnsThePortionToTheTransportModuleOnce()
        {
            Start(c => c.IsUseStrongAlcohol = true);
            var stamp = OpenBottle();
            var order = terminal.Order(terminal.Vodka);
            // Three portions are paid: 150 ml, leaving 0.7 − 0.15 = 0.55.
            terminal.Host.ChangeAmount(order.Id, order.LiveItems.Single().Id, 3);
            terminal.Host.PayOrder(order.Id);

            // One of the three portions is returned without a write-off.
            var refund = terminal.Host.ReturnItems(order.Id, terminal.NoWriteOff, ChequeTransferType.Put, (itemId: order.LiveItems.Single().Id, amount: 1m));

            Assert.IsNotType<ErrorResult>(refund.Result);
            // +150 ml for the sale and a single −50 ml for the return, with no second return
            // record.
            Assert.Equal(new int?[] { 150, -50 }, ClosedVolumes().Select(d => d.Volume));
            // The sale record goes from 150 to 100 ml.
            Assert.Equal(new[] { 100 }, RunningTerminal.Resolve<IOrderSaleDataDbOperations>().GetAllOrderSaleData().Select(d => d.ClosedVolume));
            // 0.55 + 0.05 = 0.6.
            Assert.Equal(0.6m, Left(stamp));
            Assert.Empty(terminal.Host.Messages);
        }

        // The checks that refuse a cheque or an order.

        private void AssertRefused(Order order, string reason)
        {
            // A refusal surfaces as an OperationCanceledException from PayOrder, whose message is
            // the reason.
            Assert.Equal(reason, Assert.Throws<OperationCanceledException>(() => terminal.Host.PayOrder(order.Id)).Message);
            Assert.NotEqual(OrderStatus.Closed, terminal.Host.GetOrderById(order.Id).Status);
            // The host is back on the order edit screen, with the order still open.
            Assert.IsType<OrderEditScreen>(terminal.Host.CurrentScreen);
        }

        [Fact]
        public void ChequeWithoutEnoughOpenVolume_IsRefusedWhenTheCashierOpensNoBottle()
        {
            Start(c => c.IsUseStrongAlcohol = true);
            // No bottle is open. Answering false to the OK/Cancel prompt declines opening one.
            var order = terminal.Order(terminal.Vodka);
            terminal.Answer(false);

            AssertRefused(order, UIResources.StrongAlcoholVolumeIsNotEnoughToContinueProcess);
            var prompt = terminal.Host.ViewManager.Popups.Single(p => p.Kind == nameof(HostViewManager.ShowOkCancelPopup));
            // The prompt names the 50 ml needed and the bottle's nomenclature name.
            Assert.Equal(string.Format(UIResources.PopNewExciseStamp, 50, "Vodka 0.7"), prompt.Text);
            // Nothing was queued to EGAIS.
            Assert.Empty(ClosedVolumes());
        }

        [Fact]
        public void StrongAlcoholOutsideTheAllowedSaleTime_IsNotPaid()
        {
            Start(c =>
            {
                c.IsUseStrongAlcohol = true;
                c.IsNeedStrongAlcoholSaleByTimeControl = true;
                // A window that does not start before it ends allows no time at all.
                c.AllowedTimeWeekSalesStrongAlcohol = new AllowedTimeWeekSalesStrongAlcoholConfigModel(Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>()
                    .Select(d => new DayOfWeekAndStartEndTimeConfigModel(d, "00:00", "00:00")).ToList());
            });
            // A bottle is open, so only the time rule is left to refuse the sale.
            OpenBottle();
            var order = terminal.Order(terminal.Vodka);

            var refusal = Assert.Throws<OperationCanceledException>(() => terminal.Host.PayOrder(order.Id));

            // The SaleByTime popup shows the same text as the exception.
            Assert.Contains(terminal.Host.ViewManager.Popups, p => p.Title == UIResources.SaleByTime && p.Text == refusal.Message);
            Assert.NotEqual(OrderStatus.Closed, terminal.Host.GetOrderById(order.Id).Status);
        }

        [Fact]
        public void StrongAlcoholOnAVirtualRegister_IsRefused()
        {
            // A register flagged virtual.
            var register = new CashRegister("Virtual", "V-1", isVirtual: true);
            Start(c => c.IsUseStrongAlcohol = true, t =>
            {
                // Cleared in beforeStart, so the virtual register is the only one the plug-in sees
                // at start.
                t.Host.CashRegisters.Clear();
                t.Host.CashRegisters.Add(register);
            });
            OpenBottle();

            // The reason carries the register's name.
            AssertRefused(terminal.Order(terminal.Vodka), string.Format(UIResources.VirtualFiscalError, register.Name));
        }

        [Fact]
        public void StrongAlcoholInADeliveryOrder_IsRefused()
        {
            Start(c => c.IsUseStrongAlcohol = true);
            OpenBottle();
            terminal.Host.OpenCafeSession();
            // Built by hand because Order() cannot make a delivery order.
            var order = terminal.Host.CreateOrder(isDelivery: true);
            terminal.Host.OpenOrder(order.Id);
            terminal.Host.AddItem(order.Id, terminal.Vodka.Id, 1);

            // The reason lists the product's name in brackets.
            AssertRefused(order, string.Format(UIResources.StrongAlcoholDeliveryOrderForbidden, "[" + terminal.Vodka.Name + "]"));
            Assert.Empty(ClosedVolumes());
        }

        [Fact]
        public void BottleTheTransportModuleNoLongerKnows_IsTakenOutOfSaleAndTheChequeRefused()
        {
            Start(c => c.IsUseStrongAlcohol = true);
            var stamp = Stamp();
            // The transport module holds 50 ml of the bottle the bar opened as 700 ml.
            utm.Post("_admin/stamps", stamp + " 50\n");
            Bottles.AddOpenForBottling(terminal.VodkaBottle.Id, terminal.VodkaBottle.Name, new List<string> { stamp }, null, DateTime.Now, 0.7m);
            // A first portion is paid; the second order below is the one expected to be refused.
            terminal.Host.PayOrder(terminal.Order(terminal.Vodka).Id);
            var order = terminal.Order(terminal.Vodka);
            // Declines the new-stamp prompt.
            terminal.Answer(false);

            AssertRefused(order, UIResources.StrongAlcoholVolumeIsNotEnoughToContinueProcess);
            // The bottle stays in the table but is no longer active in the transport module.
            Assert.False(Bottles.GetAllOpenForBottlingProducts().Single().IsActiveInUtm);
            // An error message naming the stamp reached the host.
            Assert.Contains(terminal.Host.Messages, m => m.Kind == "Error" && m.Text.Contains(stamp));
            // The plug-in passes (excise stamp, FSRAR id, status, time).
            var status = terminal.Host.EgaisCalls.Where(c => c.Kind == nameof(TerminalHost.AddEgaisMarkStatusIntoQueue))
                .SelectMany(c => (IReadOnlyList<(string, string, ExciseStatus Status, DateTime)>)c.Data);
            // Compared without the time, which the test cannot know.
            Assert.Contains((stamp, RunningTerminal.FsrarId, ExciseStatus.NotFound), status.Select(d => (d.Item1, d.Item2, d.Status)));
        }
    }
}
