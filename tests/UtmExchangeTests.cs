/*
 * Runs UtmExchangeManager against a StandInServer over real HTTP. The constructor registers a
 * config pointing at the server's URL, along with the XML converter, the HTTP client factory and
 * the HTTP call service, and only then builds the manager. Sell wraps stamps into
 * StrongAlcoholProduct bottles and sends them as one cheque, and each test then checks whether the
 * result is a UtmOkResult or a UtmExceptionResult. Some tests first seed the server with stamps by
 * posting to "_admin/stamps". Each test instance makes fresh stamps from GUIDs, so sales left on
 * the server by earlier tests cannot collide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Converters;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services;
using Xunit;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// The UTM exchange manager against the transport-module stand-in, which is given the plug-in's
    /// resx so that its error texts are the ones the client looks for.
    /// </summary>
    [Collection("Container")]
    public sealed class UtmExchangeTests : IDisposable
    {
        /// <summary>
        /// The resx path is wrapped in quotes so that a path containing spaces reaches the server
        /// as one argument.
        /// </summary>
        private readonly StandInServer server = new StandInServer("UtmServer",
            "\"" + Path.Combine(StandInServer.Root, "Brarovo.Front.Api.AlcoholMarkingPlugin.Localization", "src", "UIResources.resx") + "\"");
        private readonly UtmExchangeManager manager;
        /// <summary>
        /// Fields are set up again for each test instance, so every test sells stamps the server
        /// has never seen.
        /// </summary>
        private readonly string stampA = Stamp('A');
        private readonly string stampB = Stamp('B');

        public UtmExchangeTests()
        {
            // The UTM address is the running server's URL, so every call from the manager reaches
            // it.
            var config = new Config { UtmAddress = server.Url, FsrarId = "030000000001" };
            ContainerService.Instance.Register<ILogAlcoholMarkingPlugin>(() => new RecordingLog()).AsSingleton();
            ContainerService.Instance.Register<IConfigService>(() => new FixedConfigService(config)).AsSingleton();
            ContainerService.Instance.Register<IXmlConverter>(() => new XmlConverter()).AsSingleton();
            ContainerService.Instance.Register<IHttpClientFactory>(() => new HttpClientFactory()).AsSingleton();
            ContainerService.Instance.Register<IUtmHttpCallService>(() => new HttpCallService(new HttpCallServiceDependencies())).AsSingleton();
            // Built last, after every service above has been registered.
            manager = new UtmExchangeManager(new UtmExchangeManagerDependencies());
        }

        public void Dispose()
        {
            // The server is stopped before the container is emptied.
            server.Dispose();
            ContainerService.Instance.Dispose();
        }

        /// <summary>A 68-character excise stamp, unique to this test run.</summary>
        private static string Stamp(char letter) => (letter + Guid.NewGuid().ToString("N").ToUpperInvariant()).PadRight(68, '0');

        /// <summary>
        /// Every bottle has a volume of 500, so a cheque holding the same stamp twice asks for 1000
        /// ml of it.
        /// </summary>
        private static StrongAlcoholProduct Bottle(string stamp) =>
            new StrongAlcoholProduct(Guid.NewGuid(), Guid.NewGuid(), stamp, "4600000000003", 500, 990m);

        /// <summary>
        /// The first ChequeTaskData value is the cheque number plus 100 (cheque 3 gives 103), and
        /// each call gets a new GUID.
        /// </summary>
        private Task<Utm.Results.Interfaces.IUtmResult> Sell(int chequeNumber, bool refund, params string[] stamps) =>
            manager.SendUtmDocument(new ChequeTaskData(100 + chequeNumber, chequeNumber, DateTime.Now, "KKT-1", 7, Guid.NewGuid()), refund,
                Array.ConvertAll(stamps, Bottle));

        [Fact]
        public async Task ChequeWithTwoStampsIsAccepted_SellingOneAgainIsReported()
        {
            // An accepted cheque has to carry both a non-empty URL and a non-empty sign.
            var accepted = Assert.IsType<UtmOkResult>(await Sell(1, false, stampA, stampB));
            Assert.False(string.IsNullOrEmpty(accepted.Url));
            Assert.False(string.IsNullOrEmpty(accepted.Sign));

            var stampC = Stamp('C');
            // stampB was sold in cheque 1, so only it is reported missing, while the new stampC
            // passes.
            var rejected = Assert.IsType<UtmExceptionResult>(await Sell(2, false, stampB, stampC));
            Assert.Equal(new[] { stampB }, rejected.MissingExciseStamps);
            // The error text names the stamp that was refused.
            Assert.Contains(stampB, rejected.Error);

            // A return puts the stamp back, so it can be sold again.
            Assert.IsType<UtmOkResult>(await Sell(3, true, stampB));
            // After the refund, the same pair that failed in cheque 2 is accepted.
            Assert.IsType<UtmOkResult>(await Sell(4, false, stampB, stampC));
        }

        [Fact]
        public async Task ChequeSellingOneStampTwicePastItsVolume_ReportsTheVolumeLeft()
        {
            // A 700 ml bottle: the second 500 ml portion of the cheque finds 200 ml left.
            server.Post("_admin/stamps", stampA + " 700\n");

            // The server was seeded with this stamp at 700 ml, and the cheque sells two 500 ml
            // portions of it.
            var result = Assert.IsType<UtmExceptionResult>(await Sell(1, false, stampA, stampA));

            // 700 - 500 leaves 200 ml for the second portion, reported in litres as 0.2.
            Assert.Equal(new Dictionary<string, decimal> { [stampA] = 0.2m }, result.VolumeCorrectionStamps);
        }

        [Fact]
        public void QueryFilterReportsAStampItDoesNotKnow()
        {
            // Only stampA is seeded; stampB stays unknown to the server.
            server.Post("_admin/stamps", stampA + "\n");

            // The availability check is synchronous, unlike SendUtmDocument.
            Assert.IsType<UtmOkResult>(manager.CheckExciseStampsAvailability(stampA));

            var result = Assert.IsType<UtmExceptionResult>(manager.CheckExciseStampsAvailability(stampA, stampB));
            Assert.Equal(new[] { stampB }, result.MissingExciseStamps);
            // The server marks each unknown stamp in the error as the stamp followed by " -
            // unknown".
            Assert.Contains(stampB + " - unknown", result.Error);
        }
    }
}
