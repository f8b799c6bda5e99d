/*
 * Drives the order edit screen buttons end to end. Each test starts the plug-in with its own
 * config, opens an order through the host and queues the popup answers and window steps the button
 * will meet. It then presses the button and reads the result back from the plug-in's storage, the
 * popups and the EGAIS calls. Answers and window steps must be queued before the press, because
 * the press returns only after its whole chain of popups and windows has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Chooser;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.OpenForBottling;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.OpenForBottling;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Host;
using Xunit;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// Job 3: the two buttons the plug-in adds to the order edit screen, pressed by the host on an
    /// order open there.
    /// </summary>
    [Collection("Container")]
    public sealed class OrderScreenButtonsTests : HostedPluginTests
    {
        /// <summary>
        /// Needs Start to have run first, since it uses Host. The session is opened before the
        /// order is created, and every product goes in at quantity 1, so OpenOrder(Gin) is an order
        /// of one Gin.
        /// </summary>
        private Order OpenOrder(params Guid[] products)
        {
            Host.OpenCafeSession();
            var order = Host.CreateOrder();
            foreach (var product in products)
                Host.AddItem(order.Id, product, 1);
            Host.OpenOrder(order.Id);
            return order;
        }

        [Fact]
        public void ConnectKegToTap_AsksTheExpirationAndTheVolumeWrittenOff_AndConnectsTheKeg()
        {
            Start(c =>
            {
                c.IsUseDraughtBeer = true; c.IsAutoSyncNomenclature = true; c.Inn = "7707083893"; c.FiasId = "0c5b2444-70a0-4932-980c-b4dc0d3f02b5";
                c.IsUseKegExpirationToChestnyZnak = true; c.IsSendKegBeerEgaisWriteOffActs = true; c.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak = false;
            });
            var db = Db<IKegTapAndAmountDbOperations>();
            db.AddTap("Tap 1");
            OpenOrder();
            // The answers go to the plug-in's popups in turn; the 48 and the "20" come back below
            // as the tap's expiration and its volume of 20.
            Answer(0, MarkCode, 48, "20");
            Windows.Then(In<IChooserViewModel>(chooser => chooser.SaveResultCommand.Execute(null)));

            Host.PressOrderEditScreenButton(UIResources.ConnectKegToTap);

            var tap = db.GetAllKegTaps().Single();
            Assert.Equal((Lager, MarkCode, 48, 20m), (tap.ProductId.Value, tap.CommodityMark, tap.Expiration.Value, tap.Volume.Value));
            var document = db.GetAllDocuments().Single();
            // The document's expiration lies 48 hours after its connect time, the hours typed
            // above. No withdrawal document appears because this config turns its automatic
            // creation off.
            Assert.Equal((TimeSpan.FromHours(48), 20m), (document.ExpirationDateTime.Value - document.ConnectDateTime, document.Volume.Value));
            Assert.Empty(Db<ICommonMarkDbOperations>().GetAllWithdrawalDocuments());
            // The expiration typed in becomes the product's default for the next keg.
            Assert.Equal(48, db.GetKegMenuItemProductInfos().Single().Expiration);
            Assert.Equal(string.Format(UIResources.TapConnectionWithVolumeSuccessfullFormat, "Lager", 20m), Popups("ShowOkPopup").Single().Text);
        }

        [Fact]
        public void OpenForBottling_OpensTheWindowForTheOrder_TheScannedBottleIsOpenedAndItsStatusQueued()
        {
            Start(c => { c.IsUseStrongAlcohol = true; c.IsAutoSyncNomenclature = true; });
            Host.Products.Add(new Product("Gin", 300) { Id = Gin });
            OpenOrder(Gin);
            // The step runs inside the press below, while the window is shown; the scanned Stamp
            // is the one Start registers with the host for Gin.
            Windows.Then(In<OpenForBottlingViewModel>(window =>
            {
                window.ProcessCode(Stamp);
                ((IEditProductViewModel)window.PopupContent).ApproveCommand.Execute(null);
                // The row shows what the order on the screen needs of the product.
                Assert.Equal(new[] { (AlcoholProductType.StrongAlcohol, 500) }, window.OpenForBottlings.Single().RequiredAlcohols);
                window.SaveCommand.Execute(null);
            }));

            Host.PressOrderEditScreenButton(UIResources.OpenForBottling);

            var opened = Db<IOpenForBottlingDbOperations>().GetAllOpenForBottlingProducts().Single();
            // The 0.7 is the 700 of the mark Start registers for this stamp, stored divided by
            // 1000.
            Assert.Equal((Gin, Stamp, 0.7m), (opened.ProductId, opened.ExciseStamp, opened.Volume.Value));
            // The plug-in passes (stamp, FSRAR id, status, date); the SDK names the first two (productCode, exciseStamp).
            var queued = ((IReadOnlyList<(string, string, ExciseStatus, DateTime)>)Host.EgaisCalls.Single(c => c.Kind == "AddEgaisMarkStatusIntoQueue").Data).Single();
            Assert.Equal(ExciseStatus.Opened, queued.Item3);
            Assert.Contains(Stamp, new[] { queued.Item1, queued.Item2 });
        }
    }
}
