/*
 * Drives ChestnyZnakExchangeManager through successive exchange passes against a local HTTP server
 * and checks how keg-connection and withdrawal documents step through their states in a SQLite
 * storage. The constructor registers the log, the migrations runner, a fixed config, a mark helper
 * and the storage in the static ContainerService before building the manager, and Dispose undoes
 * all of it. Every test calls SendSelectedDocuments once per expected state step and asserts the
 * states in between, so an extra or missing transition in one pass fails an assertion.
 */
using System;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Xunit;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// The exchange manager against the marking-service stand-in, with documents in a SQLite
    /// storage. Each SendSelectedDocuments() is one exchange pass over all waiting documents.
    /// </summary>
    [Collection("Container")]
    public sealed class ChestnyZnakExchangeTests : IClassFixture<TestCertificate>, IDisposable
    {
        // 01 + GTIN + 21 + serial, then GS and a crypto tail that the identification code leaves out.
        private const string KegMark = "0104600000000001215kegA1\u001d93abcd";

        /// <summary>
        /// A GUID-named temporary folder per test instance keeps each test's SQLite files apart;
        /// Dispose deletes it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "amp-chestnyznak-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Collects the formatted log lines, which the tests match by prefix such as ERROR, WARN or
        /// INFO.
        /// </summary>
        private readonly RecordingLog log = new RecordingLog();
        /// <summary>
        /// Its Url is the base of both API addresses in the config, and posting to its
        /// _admin/expire-tokens endpoint is how a test invalidates the tokens it has issued.
        /// </summary>
        private readonly StandInServer server = new StandInServer("ChestnyZnakServer");
        private readonly AlcoholMarkingPluginStorage storage;
        private readonly ChestnyZnakExchangeManager manager;

        public ChestnyZnakExchangeTests(TestCertificate certificate)
        {
            // Both the v3 and v4 addresses point at the same server; the certificate name and
            // expiration come from the TestCertificate class fixture, which xUnit shares across
            // this class's tests.
            var config = new Config
            {
                Inn = "7700000000",
                Kpp = "770001001",
                CertificateName = certificate.Model.Name,
                CertificateExpiration = certificate.Model.ExpirationDate,
                ChestnyZnakAddressV3 = server.Url + "api/v3/true-api",
                ChestnyZnakAddressV4 = server.Url + "api/v4/true-api"
            };
            ContainerService.Instance.Register<ILogAlcoholMarkingPlugin>(() => log).AsSingleton();
            ContainerService.Instance.Register<MigrationsRunner>(() => new MigrationsRunner()).AsSingleton();
            ContainerService.Instance.Register<IConfigService>(() => new FixedConfigService(config)).AsSingleton();
            ContainerService.Instance.Register<IBarcodeHelper>(() => new MarkCodeHelper()).AsSingleton();
            storage = new AlcoholMarkingPluginStorage(folder, new AlcoholMarkingPluginStorageDependencies());
            // The one storage instance is registered under both DB interfaces, so the manager and
            // the test helpers read and write the same database.
            ContainerService.Instance.Register<IKegTapAndAmountDbOperations>(() => storage).AsSingleton();
            ContainerService.Instance.Register<ICommonMarkDbOperations>(() => storage).AsSingleton();
            // Built after the registrations above, so anything it resolves from the container
            // while being constructed is already there.
            manager = new ChestnyZnakExchangeManager(new ChestnyZnakExchangeManagerDependencies(), new ServiceFactory(), false);
        }

        public void Dispose()
        {
            manager.Dispose();
            server.Dispose();
            // ContainerService.Instance is static and shared by every test in the Container
            // collection, so its registrations have to be cleared before the next test registers
            // its own.
            ContainerService.Instance.Dispose();
            // Pooled SQLite connections can keep the database file open; clearing the pools lets
            // the folder be deleted, and an IOException from the delete is swallowed so cleanup
            // never fails a test.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Single() fails the test if a pass created a second document or lost the first.
        /// </summary>
        private IChestnyZnakDocumentInfoEntityItem KegDocument() => storage.GetAllDocuments().Single();

        private IChestnyZnakWithdrawalDocumentEntityItem Withdrawal() => storage.GetAllWithdrawalDocuments().Single();

        /// <summary>
        /// Adds one tap and connects a keg carrying KegMark to it; the Guid that AddKegOnTap
        /// returns is the keg document's id, which a draught-beer withdrawal then refers to.
        /// </summary>
        private Guid ConnectKeg()
        {
            storage.AddTap("Tap 1");
            return storage.AddKegOnTap(storage.GetAllKegTaps().Single().Id, Guid.NewGuid(), KegMark, DateTime.Now, 48, 30m);
        }

        [Fact]
        public void KegDocumentAndItsWithdrawalAreCreatedAndCheckedOk()
        {
            // The returned id ties the withdrawal to this keg's connection document.
            var kegDocumentId = ConnectKeg();
            storage.CreateDraughtBeerWithdrawalDocument(KegMark, DateTime.Now, kegDocumentId);

            manager.SendSelectedDocuments();
            Assert.Equal(ChestnyZnakDocumentInfoState.CheckState, KegDocument().ChestnyZnakState);
            Assert.NotNull(KegDocument().ChestnyZnakDocumentId);
            // The withdrawal waits until the keg document is checked.
            Assert.Equal(ChestnyZnakDocumentInfoState.CreateState, Withdrawal().State);

            // Pass two checks the keg document, and only then is the withdrawal sent, so the
            // withdrawal stays one pass behind it.
            manager.SendSelectedDocuments();
            Assert.Equal(ChestnyZnakDocumentInfoState.CheckOkState, KegDocument().ChestnyZnakState);
            Assert.Equal(ChestnyZnakDocumentInfoState.CheckState, Withdrawal().State);

            // Pass three checks the withdrawal; a run with no failures leaves both document types'
            // common errors empty and logs no ERROR or WARN line.
            manager.SendSelectedDocuments();
            Assert.Equal(ChestnyZnakDocumentInfoState.CheckOkState, Withdrawal().State);
            Assert.Equal(string.Empty, manager.GetCommonError(DocumentType.ConnectTap));
            Assert.Equal(string.Empty, manager.GetCommonError(DocumentType.Withdrawal));
            Assert.DoesNotContain(log.Lines, l => l.StartsWith("ERROR") || l.StartsWith("WARN"));
        }

        /// <summary>
        /// A plain withdrawal with no keg takes two passes to fail: one to send it, one to check
        /// it.
        /// </summary>
        [Fact]
        public void DocumentTheServiceRejectsEndsInCheckFailedState()
        {
            // No serial (21...) after the GTIN: the service accepts the document and then finds
            // the code malformed (CHECKED_NOT_OK).
            storage.CreateWithdrawalDocument(DateTime.Now, WithdrawalReason.Retail, ProductGroup.Milk, "[\"0104600000000001\"]");

            manager.SendSelectedDocuments();
            Assert.Equal(ChestnyZnakDocumentInfoState.CheckState, Withdrawal().State);

            manager.SendSelectedDocuments();
            Assert.Equal(ChestnyZnakDocumentInfoState.CheckFailedState, Withdrawal().State);
            // The error description carries the service's field path, here the first product's
            // cis.
            Assert.Contains("products[0].cis", Withdrawal().ErrorDescription);

            // A rejected document is final: the next exchange leaves it alone.
            manager.SendSelectedDocuments();
            Assert.Equal(ChestnyZnakDocumentInfoState.CheckFailedState, Withdrawal().State);
        }

        [Fact]
        public void ExpiredTokenGivesUnauthorizedAndTheNextExchangeSignsInAgain()
        {
            ConnectKeg();
            manager.SendSelectedDocuments();
            Assert.Equal(ChestnyZnakDocumentInfoState.CheckState, KegDocument().ChestnyZnakState);

            // The tokens issued in the first pass are invalidated on the server, so the next pass
            // is refused as unauthorized.
            server.Post("_admin/expire-tokens");
            // The failed pass must not move the document; it sets the common error and logs the
            // cause.
            manager.SendSelectedDocuments();

            Assert.Equal(ChestnyZnakDocumentInfoState.CheckState, KegDocument().ChestnyZnakState);
            Assert.Equal(UIResources.UnauthorizedAccess, manager.GetCommonError(DocumentType.ConnectTap));
            Assert.Contains(log.Lines, l => l.StartsWith("ERROR Unauthorized access") && l.Contains("UnauthorizedException"));

            // Nothing is reset between passes, yet this pass signs in again, finishes the check,
            // clears the common error and logs that authorization was restored.
            manager.SendSelectedDocuments();
            Assert.Equal(ChestnyZnakDocumentInfoState.CheckOkState, KegDocument().ChestnyZnakState);
            Assert.Equal(string.Empty, manager.GetCommonError(DocumentType.ConnectTap));
            Assert.Contains(log.Lines, l => l.StartsWith("INFO Authorization in Chestny znak restored after error"));
        }

        /// <summary>
        /// The identification code is the mark up to its first GS; the rest is not called here.
        /// </summary>
        private sealed class MarkCodeHelper : IBarcodeHelper
        {
            /// <summary>
            /// Everything before the first GS: for KegMark that is 0104600000000001215kegA1. The
            /// other members throw NotSupportedException, so a call to any of them fails the test
            /// loudly.
            /// </summary>
            public string GetIdentificationCodeFromMarkCode(string mark) => mark.Split('\u001d')[0];
            public string GetGtinFromMarkCode(string mark) => throw new NotSupportedException();
            public bool IsExciseStampValid(string mark) => throw new NotSupportedException();
            public bool IsEanValid(string mark) => throw new NotSupportedException();
            public bool CheckMarkPrefix(string mark, out string gtin) => throw new NotSupportedException();
            public string AddLeadingZeroToGtinIfNeed(string code) => throw new NotSupportedException();
            public bool IsGtinValid(string gtin) => throw new NotSupportedException();
            public bool TryGetNormalizedGtin(string code, out string normalizedGtin) => throw new NotSupportedException();
        }
    }
}
