/*
 * Checks the plug-in's SQLite storage against a fresh temporary folder for each test. The
 * constructor registers a recording log and a migrations runner as container singletons, and each
 * test then opens storage over that folder through Open. The tests check that opening creates and
 * migrates the database file, that tap, keg, document and order sale rows read back as written,
 * and that a foreign sale item type is refused. Dispose empties the shared container and the
 * SQLite pools before it deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations;
using Xunit;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, which matters here because every
    /// test class registers into the single static ContainerService.Instance.
    /// </summary>
    [Collection("Container")]
    public sealed class StorageTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance gives each test its own empty database folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "amp-storage-" + Guid.NewGuid().ToString("N"));
        private readonly RecordingLog log = new RecordingLog();

        public StorageTests()
        {
            // Registered as singletons, so the runner the test resolves later is the same instance
            // registered here.
            ContainerService.Instance.Register<ILogAlcoholMarkingPlugin>(() => log).AsSingleton();
            ContainerService.Instance.Register<MigrationsRunner>(() => new MigrationsRunner()).AsSingleton();
        }

        public void Dispose()
        {
            // Emptying the container lets the next test register its own log and runner.
            ContainerService.Instance.Dispose();
            // Pooled SQLite connections can keep the database file open, which would make the
            // folder delete fail.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            // A delete that still fails with an IOException is ignored, so cleanup never fails the
            // test.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Every call builds a new storage over the same folder, so a second call reopens the
        /// existing database.
        /// </summary>
        private AlcoholMarkingPluginStorage Open() => new AlcoholMarkingPluginStorage(folder, new AlcoholMarkingPluginStorageDependencies());

        [Fact]
        public void NewFolderGetsDatabaseWithAllMigrationsAndVersion_ReopeningChangesNothing()
        {
            Open();

            Assert.True(File.Exists(Path.Combine(folder, "AlcoholMarkingPluginStorage.db")));
            var runner = ContainerService.Instance.Resolve<MigrationsRunner>();
            // Opens a separate data context on the same file, so the version is read from the
            // database itself.
            using (var context = new StorageDataContext(new System.Data.SQLite.SQLiteConnectionStringBuilder { DataSource = Path.Combine(folder, "AlcoholMarkingPluginStorage.db") }.ConnectionString, new StorageDataContextDependencies()))
                Assert.Equal(runner.CurrentDbMigrationNumber, context.GetVersionDb());
            // The migration count is fixed at 25, so adding a migration means updating this
            // number.
            Assert.Equal(25, runner.CurrentDbMigrationNumber);
            Assert.DoesNotContain(log.Lines, l => l.StartsWith("ERROR"));

            // Empties the recorded lines so the checks below see only what the second open logs.
            while (log.Lines.TryDequeue(out _)) { }
            Open();

            // On reopening, the log still holds the line for this migration but no "INFO Success"
            // line.
            Assert.Contains(log.Lines, l => l.Contains("Running migration: CreateInventarisationDraftTablesMigration"));
            Assert.DoesNotContain(log.Lines, l => l == "INFO Success");
        }

        [Fact]
        public void TapKegAndOrderSaleDataAreStoredAndReadBack()
        {
            var storage = Open();
            storage.AddTap("Tap 1");
            var tap = storage.GetAllKegTaps().Single();
            var productId = Guid.NewGuid();

            // The returned id has to match the one document created for the keg.
            var documentId = storage.AddKegOnTap(tap.Id, productId, "0104600000000001215abc", new DateTime(2026, 12, 1, 10, 0, 0), 48, 30m);

            var kegTap = storage.GetTapById(tap.Id);
            Assert.Equal(productId, kegTap.ProductId);
            Assert.Equal(30m, kegTap.Volume);
            var document = storage.GetAllDocuments().Single();
            Assert.Equal(documentId, document.Id);
            // The expiration must fall 48 hours after the time passed to AddKegOnTap.
            Assert.Equal(new DateTime(2026, 12, 3, 10, 0, 0), document.ExpirationDateTime);

            var orderId = Guid.NewGuid();
            // Stored with a closed volume of 100 and a cocktails volume of 0.
            storage.AddOrderSaleData(new[] { new OrderSaleDataEntityItem(productId, Guid.NewGuid(), orderId, "stamp-1", null, 100, 0, false, null) });
            var saleData = storage.GetOrderSaleData(orderId).Single();
            // Each tuple carries the row id, the new closed volume and the new cocktails volume.
            storage.UpdateOrderSaleData(new[] { (saleData.Id, 150, 50) });

            saleData = storage.GetOrderSaleData(orderId).Single();
            Assert.Equal((150, 50), (saleData.ClosedVolume, saleData.CocktailsVolume));
            // An order id with no rows gives an empty result, not null.
            Assert.Empty(storage.GetOrderSaleData(Guid.NewGuid()));
        }

        [Fact]
        public void OrderSaleDataOfAnotherTypeIsRefusedAsDatabaseError()
        {
            var storage = Open();

            // The item implements the interface but is not an OrderSaleDataEntityItem, and the
            // storage must raise DatabaseException for it.
            Assert.Throws<DatabaseException>(() => storage.AddOrderSaleData(new IOrderSaleDataEntityItem[] { new ForeignSaleData() }));
        }

        /// <summary>
        /// Satisfies IOrderSaleDataEntityItem with plain default values; IsEqual always returns
        /// false.
        /// </summary>
        private sealed class ForeignSaleData : IOrderSaleDataEntityItem
        {
            public Guid Id { get; set; }
            public Guid OrderId { get; set; }
            public Guid ProductId { get; set; }
            public Guid MenuItemId { get; set; }
            public string ExciseStamp { get; set; }
            public DateTime? ChequeDate { get; set; }
            public int ClosedVolume { get; set; }
            public int CocktailsVolume { get; set; }
            public bool IsSentToServer { get; set; }
            public Guid? CashRegisterId { get; set; }
            public bool IsWeightProduct => false;
            public bool IsEqual(IOrderSaleDataEntityItem other) => false;
        }
    }
}
