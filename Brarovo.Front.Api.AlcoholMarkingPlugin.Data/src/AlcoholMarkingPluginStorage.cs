/*
 * Keeps the alcohol-marking plugin's data in a SQLite file under a given root folder and exposes
 * it through eight data-operation interfaces. Construction is serialized process-wide by a static
 * lock and runs these steps in order: it registers Guid-as-lowercase-text mappings, creates the
 * folder and all tables when the .db file is absent, and moves data over from an .sdf database
 * found beside it. It then records the current migration number and runs data migrations. After
 * that, each public method opens its own StorageDataContext, delegates one operation (or a short
 * fixed pair of calls) to it and disposes it, so no connection or entity state survives between
 * calls. Failures in setup are logged and surfaced as DatabaseException carrying a localized
 * message.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data
{
    /// <summary>
    /// One instance serves all eight interfaces. Its only state is the read-only paths, connection
    /// string builder and dependencies fixed in the constructor, so once construction has returned
    /// the public methods do not depend on being called in any particular order.
    /// </summary>
    public class AlcoholMarkingPluginStorage
        : IKegTapAndAmountDbOperations,
          IOpenForBottlingDbOperations,
          ICommonMarkDbOperations,
          ICommonDbOperations,
          IOrderSaleDataDbOperations,
          ILocalReturnVolumeDbOperations,
          IPackedBeerMarkSaleDbOperations,
          IInventarisationDraftDbOperations
    {
        /// <summary>
        /// Static, so the lock is shared by every instance in the process. Two storages constructed
        /// at the same time, even for different folders, run table creation and migration one after
        /// the other.
        /// </summary>
        private static readonly object SyncDbCreation = new object();
        /// <summary>
        /// Root folder as passed in; CreateDatabase creates it if needed and both database paths
        /// are built from it.
        /// </summary>
        private readonly string storageFolderPath;
        private readonly string databaseFileFullPath;
        /// <summary>
        /// Built once from databaseFileFullPath. Every data context and the migrator's target take
        /// its ConnectionString, so they all open the same file.
        /// </summary>
        private readonly SQLiteConnectionStringBuilder connectionStringBuilder;

        /// <summary>
        /// The {0} placeholder receives the .sdf path built in the constructor. This string is used
        /// only as the migrator's source connection.
        /// </summary>
        private const string SqlCeConnectionStringFormat =
            "Persist Security Info = False; Data Source = {0}; File Mode = 'Read Write'; Max Database Size = 2048; SSCE:Default Lock Timeout=300000; Flush interval = 1";

        private const string DbName = "AlcoholMarkingPluginStorage";
        private const string SqliteDbExtension = ".db";
        /// <summary>
        /// Both database files share DbName. With root folder "root", the SQLite file is root +
        /// AlcoholMarkingPluginStorage.db, and the file checked for migration is root +
        /// AlcoholMarkingPluginStorage.sdf.
        /// </summary>
        private const string DbFileName = DbName + SqliteDbExtension;
        private const string SqlCeDbExtension = ".sdf";

        /// <summary>
        /// Supplies the log and the migrations runner. Both are read through .Value at each use
        /// rather than stored in fields.
        /// </summary>
        internal readonly IAlcoholMarkingPluginStorageDependencies deps;

        /// <summary>
        /// Called only from the constructor, inside the lock. Any exception from mapping setup or
        /// table creation is logged with its messages and replaced by a DatabaseException that
        /// carries only the localized text, so the caller never sees the original exception type.
        /// "Db created" is logged only when neither step threw.
        /// </summary>
        private void PrepareEnvironment()
        {
            try
            {
                deps.Log.Value.Info("Path to db: " + databaseFileFullPath);
                deps.Log.Value.Info(@"Connection string: " + connectionStringBuilder.ConnectionString);
                deps.Log.Value.Info("Starting db creation");
                // Mappings must be in place before CreateDatabase, because CreateTable derives
                // column types from MappingSchema.Default. Run the other way round, the Guid
                // columns would get the provider's default type instead of NVarChar.
                SetDefaultMappings();
                CreateDatabase();
            }
            catch (Exception ex)
            {
                deps.Log.Value.ErrorFormat("Database operation failed: {0}", ex.ExceptionMessages());
                throw new DatabaseException(Localization.UIResources.DatabaseError);
            }
            deps.Log.Value.Info("Db created");
        }

        /// <summary>
        /// Changes the process-wide MappingSchema.Default, so it affects every LinqToDB context
        /// that uses the default schema, not only this storage's contexts. Each new instance
        /// re-applies the same values. Guids are stored as lowercased Guid.ToString() text, the
        /// 36-character hyphenated form, and a null Guid? becomes a null parameter and a null
        /// string.
        /// </summary>
        private void SetDefaultMappings()
        {
            var fluentMapping = MappingSchema.Default;
            fluentMapping.SetDataType(typeof(Guid), DataType.NVarChar);
            fluentMapping.SetDataType(typeof(Guid?), DataType.NVarChar);
            // The parameter conversions give Guids passed into queries the same lowercase text
            // form as the stored values, so a lookup by id compares two strings of identical
            // shape.
            fluentMapping.SetConvertExpression<Guid, DataParameter>(
                g => new DataParameter { Value = g.ToString().ToLower(), DataType = DataType.NVarChar });
            fluentMapping.SetConvertExpression<Guid?, DataParameter>(
                g => new DataParameter { Value = g.HasValue ? g.Value.ToString().ToLower() : null, DataType = DataType.NVarChar });
            fluentMapping.SetConvertExpression<Guid, string>(g => g.ToString().ToLower());
            fluentMapping.SetConvertExpression<Guid?, string>(g => g == null ? null : g.Value.ToString().ToLower());
        }

        /// <summary>
        /// Both arguments are required and are checked before any file work. The whole setup then
        /// runs under SyncDbCreation in this order: folder and tables, an optional migration from
        /// .sdf, then ProceedDataMigration. An exception at any step means no instance is returned.
        /// </summary>
        public AlcoholMarkingPluginStorage(string rootFolderName, IAlcoholMarkingPluginStorageDependencies deps)
        {
            this.deps = deps ?? throw new ArgumentNullException(nameof(deps));

            storageFolderPath = rootFolderName ?? throw new ArgumentNullException(nameof(rootFolderName));
            // Example: rootFolderName "root" yields databaseFileFullPath root +
            // AlcoholMarkingPluginStorage.db, combined with the platform's path separator.
            databaseFileFullPath = Path.Combine(storageFolderPath, DbFileName);
            connectionStringBuilder = new SQLiteConnectionStringBuilder { DataSource = databaseFileFullPath };


            // The .sdf path in the same root folder. Its existence alone decides whether the
            // migration branch is entered.
            var dbFilePath = Path.Combine(rootFolderName, DbName + SqlCeDbExtension);
            lock (SyncDbCreation)
            {
                // Runs before the .sdf check, so the SQLite file and its tables already exist as
                // the migration target by the time the branch is reached.
                PrepareEnvironment();
                if (File.Exists(dbFilePath))
                {
                    try
                    {
                        // The migrator writes into the SQLite file, so the branch continues only
                        // when that file exists. PrepareEnvironment has just created it if it was
                        // missing.
                        if (File.Exists(databaseFileFullPath))
                        {
                            using (var dataContext = GetDataContext())
                            {
                                // Migration runs only when GetVersionDb returns 0. Any other value
                                // skips it and leaves the .sdf file where it is.
                                if (dataContext.GetVersionDb() == 0)
                                {
                                    deps.Log.Value.Info("Starting db migration from SqlCe to Sqlite");
                                    // The migrator reads from the .sdf connection built from
                                    // SqlCeConnectionStringFormat and writes to the same SQLite
                                    // connection string used everywhere else.
                                    var migrator = new AlcoholMarkingPluginDbMigrator(string.Format(SqlCeConnectionStringFormat, dbFilePath), connectionStringBuilder.ConnectionString, new AlcoholMarkingPluginDbMigratorDependencies());
                                    migrator.Migrate();
                                    deps.Log.Value.Info("Db migration completed in success");
                                    File.Move(dbFilePath, $"{dbFilePath}.{DateTime.Now:yyyy-MM-dd_HH.mm.ss}.bak");
                                    deps.Log.Value.Info("Backed up old db");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the branch ends construction, including a failure in the
                        // rename. The SQLite file is deleted so that a later construction starts
                        // from a freshly created file. If the rename had not happened, the .sdf is
                        // still present and the migration is attempted again on that later
                        // construction.
                        deps.Log.Value.Error($"Database migration from: {dbFilePath} failed.{Environment.NewLine}{ex.ExceptionMessages()}");
                        try
                        {
                            // Pooled connections are cleared first because an open pooled handle
                            // on the file could make File.Delete fail.
                            SQLiteConnection.ClearAllPools();
                            if (File.Exists(databaseFileFullPath))
                            {
                                // Удаляем файл базы данных, если он существует
                                File.Delete(databaseFileFullPath);
                                deps.Log.Value.Info($"Successfully deleted corrupted database file: {databaseFileFullPath}");
                            }
                        }
                        catch (Exception deleteEx)
                        {
                            deps.Log.Value.ErrorFormat("Failed to delete corrupted database file: {0}", deleteEx.Message);
                        }

                        throw new DatabaseException(Localization.UIResources.DatabaseError);
                    }

                }

                // Runs whether or not the .sdf branch was taken. It sits outside both try blocks,
                // so its exceptions reach the constructor's caller without being logged or wrapped
                // in this class.
                ProceedDataMigration();

            }
        }
        
        /// <summary>
        /// Called at the end of the constructor while the lock is held, and does nothing if the
        /// SQLite file is absent. Otherwise it passes CurrentDbMigrationNumber to AddVersionDb and
        /// then hands the same context to RunMigrations, so both steps run on one connection and in
        /// that order.
        /// </summary>
        internal void ProceedDataMigration()
        {
            if (File.Exists(databaseFileFullPath))
            {
                using (var dataContext = GetDataContext())
                {
                    deps.Log.Value.Info("Proceeding to data migration on db: " + databaseFileFullPath);
                    dataContext.AddVersionDb(deps.MigrationsRunner.Value.CurrentDbMigrationNumber);
                    deps.Log.Value.Info($"Current plugin migration number: {deps.MigrationsRunner.Value.CurrentDbMigrationNumber}");
                    
                    deps.MigrationsRunner.Value.RunMigrations(dataContext);
                }
            }
        }

        /// <summary>
        /// Creates a new context with fresh StorageDataContextDependencies on every call. Each
        /// caller owns the context and disposes it through using, so no context outlives a single
        /// method.
        /// </summary>
        private StorageDataContext GetDataContext()
        {
            return new StorageDataContext(connectionStringBuilder.ConnectionString, new StorageDataContextDependencies());
        }

        /// <summary>
        /// Directory.CreateDirectory does nothing when the folder already exists. Tables are
        /// created only when the .db file is absent; an existing file, even one lacking some
        /// tables, is not inspected or altered here.
        /// </summary>
        private void CreateDatabase()
        {
            deps.Log.Value.Info("Creating DB");

            Directory.CreateDirectory(storageFolderPath);
            if (!File.Exists(databaseFileFullPath))
            {
                EnsureCreatedAllDbEntityTables();
            }
        }

        /// <summary>
        /// Creates all sixteen entity tables inside one transaction. If any CreateTable throws, the
        /// transaction is disposed without Commit and none of the tables are kept.
        /// TableOptions.None requests no existence check, so calling this public method on a
        /// database that already holds one of these tables fails instead of skipping that table.
        /// </summary>
        public void EnsureCreatedAllDbEntityTables()
        {
            using (var db = GetDataContext())
            using (var transaction = db.BeginTransaction())
            {
                db.CreateTable<AmountEntityItem>(tableOptions: TableOptions.None);
                db.CreateTable<ChestnyZnakDocumentInfoEntityItem>(tableOptions: TableOptions.None);
                db.CreateTable<ChestnyZnakOsuDocumentEntityItem>(tableOptions: TableOptions.None);
                db.CreateTable<ChestnyZnakWithdrawalDocumentEntityItem>(tableOptions: TableOptions.None);
                db.CreateTable<CommonMarkSaleEntityItem>(tableOptions: TableOptions.None);
                db.CreateTable<KegAlcoholProductEntityItem>(tableOptions: TableOptions.None);
                db.CreateTable<LocalReturnVolumeEntityItem>(tableOptions: TableOptions.None);
                db.CreateTable<MenuItemProductInfoEntityItem>(tableOptions: TableOptions.None);
                db.CreateTable<OpenForBottlingEntityItem>(tableOptions: TableOptions.None);
                db.CreateTable<OrderSaleDataEntityItem>(tableOptions: TableOptions.None);
                db.CreateTable<PackedBeerMarkSaleEntityItem>(tableOptions: TableOptions.None);
                db.CreateTable<TapKegEntityItem>(tableOptions: TableOptions.None);
                db.CreateTable<VersionDbEntityItem>(tableOptions: TableOptions.None);

                db.CreateTable<InventarisationDraftProductEntityItem>(tableOptions: TableOptions.None);
                db.CreateTable<InventarisationDraftBottleEntityItem>(tableOptions: TableOptions.None);
                db.CreateTable<InventarisationDraftLockEntityItem>(tableOptions: TableOptions.None);

                // Commit is the last step; until it runs, none of the tables created above are
                // committed.
                transaction.Commit();
            }
        }

        /// <summary>
        /// The draft lock and draft contents are read and written only through the database. Each
        /// method below opens its own context and this class caches no owner between calls, so
        /// every call sees whatever is in the file at that moment.
        /// </summary>
        public IInventarisationDraftLockEntityItem? GetInventarisationDraftLock()
        {
            using (var dataContext = GetDataContext())
                return dataContext.GetInventarisationDraftLock();
        }

        /// <summary>
        /// Acquiring, force-taking, renewing and releasing are separate calls on separate
        /// connections. The caller sequences them and keeps using the terminalId it acquired with.
        /// </summary>
        public InventarisationDraftLockAcquireStatus TryAcquireInventarisationDraftLock(Guid terminalId, string userName)
        {
            using (var dataContext = GetDataContext())
                return dataContext.TryAcquireInventarisationDraftLock(terminalId, userName);
        }

        /// <summary>
        /// expectedOwnerTerminalId is forwarded unchanged alongside the new owner's terminalId and
        /// userName; the returned status is the data context's.
        /// </summary>
        public InventarisationDraftLockAcquireStatus ForceTakeOverInventarisationDraftLock(
            Guid terminalId,
            string userName,
            Guid expectedOwnerTerminalId)
        {
            using (var dataContext = GetDataContext())
                return dataContext.ForceTakeOverInventarisationDraftLock(terminalId, userName, expectedOwnerTerminalId);
        }

        /// <summary>
        /// hasUserActivity is forwarded with terminalId; the bool result comes from the context,
        /// not from state held here.
        /// </summary>
        public bool RenewInventarisationDraftLock(Guid terminalId, bool hasUserActivity)
        {
            using (var dataContext = GetDataContext())
                return dataContext.RenewInventarisationDraftLock(terminalId, hasUserActivity);
        }

        /// <summary>
        /// Returns nothing, so the caller cannot tell from this call whether a lock was actually
        /// released.
        /// </summary>
        public void ReleaseInventarisationDraftLockIfOwnedBy(Guid terminalId)
        {
            using (var dataContext = GetDataContext())
                dataContext.ReleaseInventarisationDraftLockIfOwnedBy(terminalId);
        }

        public IReadOnlyList<IInventarisationDraftProductEntityItem> GetInventarisationDraftProducts()
        {
            using (var dataContext = GetDataContext())
                return dataContext.GetInventarisationDraftProducts();
        }

        public IReadOnlyList<IInventarisationDraftBottleEntityItem> GetInventarisationDraftBottles()
        {
            using (var dataContext = GetDataContext())
                return dataContext.GetInventarisationDraftBottles();
        }

        /// <summary>
        /// Products and bottles travel together in one call on one context; the bool result is the
        /// data context's.
        /// </summary>
        public bool ReplaceInventarisationDraft(
            Guid terminalId,
            IReadOnlyCollection<IInventarisationDraftProductEntityItem> products,
            IReadOnlyCollection<IInventarisationDraftBottleEntityItem> bottles)
        {
            using (var dataContext = GetDataContext())
                return dataContext.ReplaceInventarisationDraft(terminalId, products, bottles);
        }

        public bool ClearInventarisationDraft(Guid terminalId)
        {
            using (var dataContext = GetDataContext())
                return dataContext.ClearInventarisationDraft(terminalId);
        }

        public bool RemoveInventarisationDraftProduct(Guid terminalId, Guid productId)
        {
            using (var dataContext = GetDataContext())
                return dataContext.RemoveInventarisationDraftProduct(terminalId, productId);
        }

        /// <summary>
        /// Unlike the other draft methods this one takes no terminalId. The product id, the
        /// (itemId, quantity) pairs and the optional date are passed through in one call.
        /// </summary>
        public void BlockInventarisedVolumesAndRemoveDraftProduct(
            Guid productId,
            IReadOnlyList<(string itemId, decimal quantity)> volumesIntoCocktails,
            DateTime? lastOperationDate)
        {
            using (var dataContext = GetDataContext())
                dataContext.BlockInventarisedVolumesAndRemoveDraftProduct(productId, volumesIntoCocktails, lastOperationDate);
        }

        /// <summary>
        /// Добавляет новую позицию на кегораздаче
        /// </summary>
        /// <param name="name">Имя позиции</param>
        public void AddTap(string name)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.AddTap(name);
            }
        }

        /// <summary>
        /// Удаляет позицию с кегораздачи
        /// </summary>
        /// <param name="tapId">Id позиции</param>
        public void RemoveTap(Guid tapId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveTap(tapId);
            }
        }

        /// <summary>
        /// Редактирует имя позиции кегораздачи
        /// </summary>
        /// <param name="tapId">Id позиции</param>
        /// <param name="name">Новое имя</param>
        public void EditTapName(Guid tapId, string name)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.EditTapName(tapId, name);
            }
        }

        /// <summary>
        /// Makes two writes on one context. The tap receives the keg with a null volume turned into
        /// 0, while the document receives volume unchanged, null included. The expiration date is
        /// dateTime plus expiration hours: 10:00 with expiration 48 gives 10:00 two days later, and
        /// a null expiration gives a null date. No transaction is opened here, so a failure in the
        /// second call does not undo the first. The returned Guid is the one CreateNewDocument
        /// gives.
        /// </summary>
        public Guid AddKegOnTap(Guid tapId, Guid productId, string markCode, DateTime dateTime, int? expiration, decimal? volume)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.AddKegOnTap(tapId, productId, markCode, dateTime, expiration, volume ?? 0);
                return dataContext.CreateNewDocument(productId, markCode, dateTime, expiration != null ? dateTime.AddHours(expiration.Value) : (DateTime?)null, volume);
            }
        }

        /// <summary>
        /// Takes the expiration as an absolute date rather than as hours, unlike AddKegOnTap;
        /// baseDocument and a null volume are forwarded unchanged.
        /// </summary>
        public Guid RecreateDraughtBeerDocument(Guid productId, string markCode, DateTime connectionDateTime, DateTime? expirationDateTime, Guid baseDocument, decimal? volume)
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.RecreateDraughtBeerDocument(productId, markCode, connectionDateTime, expirationDateTime, baseDocument, volume);
            }
        }

        /// <summary>
        /// commodityMark and draughtBeerDocumentId go to the context together; nothing is returned
        /// to identify the new document.
        /// </summary>
        public void CreateDraughtBeerWithdrawalDocument(string commodityMark, DateTime creationDateTime, Guid draughtBeerDocumentId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.CreateDraughtBeerWithdrawalDocument(commodityMark, creationDateTime, draughtBeerDocumentId);
            }
        }

        /// <summary>
        /// Удаляет кегу с крана.
        /// </summary>
        public void RemoveKegFromTap(Guid tapId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveKegFromTap(tapId);
            }
        }

        /// <summary>
        /// Получает все краны
        /// </summary>
        public IList<ITapKegEntityItem> GetAllKegTaps()
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetAllKegTaps();
            }
        }

        /// <summary>
        /// Возвращает кран по Id.
        /// </summary>
        public ITapKegEntityItem GetTapById(Guid id)
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetTapById(id);
            }
        }

        /// <summary>
        /// Получает все позиции на разлив (открытые на разлив)
        /// </summary>
        public IList<IOpenForBottlingEntityItem> GetAllOpenForBottlingProducts()
        {
            // Calls GetAllOpenForBottlingTaps on the context; the public name differs, but the
            // list is returned as received.
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetAllOpenForBottlingTaps();
            }
        }

        /// <summary>
        /// Удаление бутылок на розлив из базы данных
        /// </summary>
        public void RemoveOpenForBottling(IReadOnlyCollection<Guid> bottleIds)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveOpenForBottling(bottleIds);
            }
        }

        /// <summary>
        /// Each tuple pairs an excise stamp with its closed-order volume. The whole list and the
        /// optional date go in one call, and an empty list is passed on unchanged.
        /// </summary>
        public void BlockStrongAlcoholClosedOrderVolumes(
            IReadOnlyList<(string exciseStamp, decimal volumeInClosedOrder)> volumesIntoClosedOrder,
            DateTime? lastOperationDate)
        {
            using (var dataContext = GetDataContext())
                dataContext.BlockStrongAlcoholClosedOrderVolumes(volumesIntoClosedOrder, lastOperationDate);
        }

        /// <summary>
        /// Same shape as BlockStrongAlcoholClosedOrderVolumes, but the volumes are those used in
        /// cocktails and go to the context's cocktail counterpart.
        /// </summary>
        public void BlockStrongAlcoholCocktailVolumes(
            IReadOnlyList<(string exciseStamp, decimal volumeInCocktail)> volumesIntoCocktails,
            DateTime? lastOperationDate)
        {
            using (var dataContext = GetDataContext())
                dataContext.BlockStrongAlcoholCocktailVolumes(volumesIntoCocktails, lastOperationDate);
        }

        /// <summary>
        /// Получить дату акцизной марки продукта
        /// </summary>
        public DateTime? GetExciseStampOpenedDate(Guid? productId, string exciseStamp, bool? isCocktailsVolume)
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetExciseStampOpenedDate(productId, exciseStamp, isCocktailsVolume);
            }
        }

        /// <summary>
        /// Добавить акцизную марку крепкого алкоголя на разлив
        /// </summary>
        public void AddOpenForBottling(Guid productId, string productName, List<string> exciseStamps, string ean, DateTime openingDate, decimal volume)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.AddStrongAlcohol(productId, productName, exciseStamps, ean, openingDate, volume);
            }
        }

        /// <summary>
        /// Получает список позиций крепкого алкоголя
        /// </summary>
        public IList<IMenuItemProductInfoEntityItem> GetStrongAlcoholMenuItemProductInfos()
        {
            // GetAllMenuItemProductInfos returns all products. The Where keeps the StrongAlcohol
            // ones, and ToList runs before the context is disposed, so the caller gets a
            // materialized list.
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetAllMenuItemProductInfos()
                    .Where(x => x.AlcoholProductType == AlcoholProductType.StrongAlcohol)
                    .ToList();
            }
        }

        /// <summary>
        /// Проверяет в базе данных хватит ли объем продукта
        /// </summary>
        public bool IsEnoughVolume(Guid productId, string exciseStamp, decimal volume, bool isCocktailsVolume)
        {
            using (var dataContext = GetDataContext())
                return dataContext.IsEnoughVolume(productId, exciseStamp, volume, isCocktailsVolume);
        }

        /// <summary>
        /// Уменьшает объем крепкого алкоголя в базе данных
        /// </summary>
        public void ChangeExciseStampVolume(string exciseStamp, decimal volume)
        {
            using (var dataContext = GetDataContext())
            {
                // Only the stamp and the volume are passed; ChangeExciseStampVolumeAndProduct
                // below also sends the product id and name.
                dataContext.ChangeExciseStampVolume(exciseStamp, volume);
            }
        }


        /// <summary>
        /// Forwards product id and name with the stamp and volume in a single call, so the volume
        /// change and the product data reach the same context.
        /// </summary>
        public void ChangeExciseStampVolumeAndProduct(Guid productId, string name, string exciseStamp, decimal volume)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.ChangeExciseStampVolumeAndProduct(productId, name, exciseStamp, volume);
            }
        }

        /// <summary>
        /// Получает список позиций продуктов используемых в приготовлении коктейлей (из спиртосодержащих жидкостей)
        /// </summary>
        public IList<IMenuItemProductInfoEntityItem> GetCocktailLiquorMenuItemProductInfos()
        {
            using (var dataContext = GetDataContext())
            {
                // Same filter-then-ToList pattern as the strong-alcohol getter, keeping only
                // AlcoholProductType.Cocktail.
                return dataContext.GetAllMenuItemProductInfos().Where(x => x.AlcoholProductType == AlcoholProductType.Cocktail).ToList();
            }
        }

        /// <summary>
        /// Обновляет доступности актцизной марки в УТМ
        /// </summary>
        public void UpdateExciseStampsAvailabilityInUtm(IReadOnlyCollection<string> exciseStamps, bool isActiveInUtm)
        {
            using (var dataContext = GetDataContext())
            {
                // Every stamp in the collection receives the same isActiveInUtm value in one call.
                dataContext.UpdateExciseStampsAvailabilityInUtm(exciseStamps, isActiveInUtm);
            }
        }

        /// <summary>
        /// Обновляет доступности актцизной марки во фронте
        /// </summary>
        public void UpdateExciseStampsAvailabilityInFront(IReadOnlyCollection<string> exciseStamps, bool isActiveInFront)
        {
            using (var dataContext = GetDataContext())
            {
                // Every stamp in the collection receives the same isActiveInFront value in one
                // call.
                dataContext.UpdateExciseStampsAvailabilityInFront(exciseStamps, isActiveInFront);
            }
        }
        
        /// <summary>
        /// Обновляет признак отправки акцизной марки на сервер
        /// </summary>
        public void UpdateExciseStampsIsSentToServer(IReadOnlyCollection<string> exciseStamps, bool isSentToServer)
        {
            using (var dataContext = GetDataContext())
            {
                // Every stamp in the collection receives the same isSentToServer value in one
                // call.
                dataContext.UpdateExciseStampsIsSentToServer(exciseStamps, isSentToServer);
            }
        }


        public void AddAmount(decimal value)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.AddAmount(value);
            }
        }

        /// <summary>
        /// Removal is by the stored amount's Guid, not by its value, so two amounts with equal
        /// values are removed separately.
        /// </summary>
        public void RemoveAmount(Guid amountId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveAmount(amountId);
            }
        }

        public IList<IAmountEntityItem> GetAllAmounts()
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetAllAmounts();
            }
        }

        /// <summary>
        /// These three state updates differ only in what is stored alongside the new state: nothing
        /// extra, the chestnyZnakDocumentId, or an error description.
        /// </summary>
        public void UpdateStateDocument(Guid documentId, ChestnyZnakDocumentInfoState newState)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateStateDocument(documentId, newState);
            }
        }


        public void UpdateStateDocumentAndChestnyZnakDocumentId(Guid documentId, ChestnyZnakDocumentInfoState newState, Guid chestnyZnakDocumentId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateStateDocumentAndChestnyZnakDocumentId(documentId, newState, chestnyZnakDocumentId);
            }
        }

        public void UpdateStateAndErrorDescriptionDocument(Guid documentId, ChestnyZnakDocumentInfoState newState, string errorDescription)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateStateAndErrorDescriptionDocument(documentId, newState, errorDescription);
            }
        }

        public void RemoveDocuments(IReadOnlyCollection<Guid> documentIds)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveDocuments(documentIds);
            }
        }

        /// <summary>
        /// Takes a List rather than a read-only collection; all listed ids receive the same
        /// egaisSendState.
        /// </summary>
        public void UpdateKegDocumentEgaisSendState(List<Guid> documentIds, EgaisSendState egaisSendState)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateKegDocumentEgaisSendState(documentIds, egaisSendState);
            }
        }

        /// <summary>
        /// Only the document id is passed; no time value is supplied by this class.
        /// </summary>
        public void UpdateRequestDateTime(Guid documentId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateRequestDateTime(documentId);
            }
        }

        public IList<IChestnyZnakDocumentInfoEntityItem> GetAllDocuments()
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetAllDocuments();
            }
        }

        /// <summary>
        /// Найти документы по кодам товара.
        /// </summary>
        /// <param name="commodityMarks">Коды товаров.</param>
        public IList<IChestnyZnakDocumentInfoEntityItem> GetDocumentsByCommodityMark(IReadOnlyCollection<string> commodityMarks)
        {
            using (var dataContext = GetDataContext())
            {
                // The whole collection of commodity marks is sent in one call, so a single context
                // serves the lookup.
                return dataContext.GetDocumentsByCommodityMark(commodityMarks);
            }
        }


        public IList<IKegAlcoholProductEntityItem> GetAllKegAlcoholProducts()
        {
            using (var dataContext = GetDataContext())
            {
                // Forwards to GetAllKegAlcoholProduct on the context, whose name is singular.
                return dataContext.GetAllKegAlcoholProduct();
            }
        }

        /// <summary>
        /// Added and deleted product ids go through one call, so both sets are applied on the same
        /// context.
        /// </summary>
        public void UpdateKegAlcoholProducts(
            IReadOnlyCollection<Guid> addedProducts, IReadOnlyCollection<Guid> deletedProducts)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateKegAlcoholProducts(addedProducts, deletedProducts);
            }
        }

        public IList<IMenuItemProductInfoEntityItem> GetKegMenuItemProductInfos()
        {
            using (var dataContext = GetDataContext())
            {
                // Filters to AlcoholProductType.DraftBeer and materializes with ToList before
                // disposal.
                return dataContext.GetAllMenuItemProductInfos()
                    .Where(x => x.AlcoholProductType == AlcoholProductType.DraftBeer)
                    .ToList();
            }
        }

        public IList<IMenuItemProductInfoEntityItem> GetPackedBeerAlcoholMenuItemProductInfos()
        {
            using (var dataContext = GetDataContext())
            {
                // Filters to AlcoholProductType.PackedBeer and materializes with ToList before
                // disposal.
                return dataContext.GetAllMenuItemProductInfos()
                    .Where(x => x.AlcoholProductType == AlcoholProductType.PackedBeer)
                    .ToList();
            }
        }

        public void UpdateMenuItemProductInfos(IReadOnlyCollection<IMenuItemProductInfoEntityItem> newProducts)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateMenuItemProductInfos(newProducts);
            }
        }

        /// <summary>
        /// Each tuple sets IsUse for one product id; the whole collection goes in one call.
        /// </summary>
        public void UpdateMenuItemProductInfosIsUse(IReadOnlyCollection<(Guid Id, bool IsUse)> productsUpdates)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateMenuItemProductInfosIsUse(productsUpdates);
            }
        }

        public void ChangeMenuItemProductInfoExpiration(Guid productId, int expiration)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.ChangeMenuItemProductInfoExpiration(productId, expiration);
            }
        }

        public List<ICommonMarkSaleEntityItem> GetCommonMarkSales()
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetCommonMarkSales();
            }
        }

        public void CreateCommonMarkSale(string gtin, Guid productId, decimal amount, DateTime saleDateTime, Guid orderId, string chequeNumber, string cafeSessionNumber, string productGroup)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.CreateCommonMarkSale(gtin, productId, amount, saleDateTime, orderId, chequeNumber, cafeSessionNumber, productGroup);
            }
        }

        /// <summary>
        /// Each tuple pairs a sale id with a document id. The context method it calls is named
        /// UpdateCommonMarkSaleDocumentId.
        /// </summary>
        public void UpdateCommonMarkSalesDocumentId(List<(Guid saleId, Guid documentId)> chequesAndDocumentIds)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateCommonMarkSaleDocumentId(chequesAndDocumentIds);
            }
        }

        public void RemoveCommonMarkSales(IReadOnlyCollection<Guid> saleIds)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveCommonMarkSales(saleIds);
            }
        }

        /// <summary>
        /// Takes no sale id. It passes gtin, product id, amount, order id and session number, a
        /// subset of the arguments given to CreateCommonMarkSale.
        /// </summary>
        public void RemoveCommonMarkSale(string gtin, Guid productId, decimal amount, Guid orderId, string cafeSessionNumber)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveCommonMarkSale(gtin, productId, amount, orderId, cafeSessionNumber);
            }
        }

        #region OSU
        /// <summary>
        /// The OSU document methods follow the same per-call context pattern as the other document
        /// methods. CreateNewOsuDocument returns the Guid produced by the context.
        /// </summary>
        public List<IChestnyZnakOsuDocumentEntityItem> GetAllOsuDocuments()
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetAllOsuDocuments();
            }
        }

        public Guid CreateNewOsuDocument(DateTime creationDateTime, string productGroup)
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.CreateNewOsuDocument(creationDateTime, productGroup);
            }
        }

        public void UpdateOsuDocumentStateAndChestnyZnakDocumentId(Guid documentId, ChestnyZnakDocumentInfoState newState, Guid chestnyZnakDocumentId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateOsuDocumentStateAndChestnyZnakDocumentId(documentId, newState, chestnyZnakDocumentId);
            }
        }

        public void UpdateOsuDocumentStateAndErrorDescriptionDocument(Guid documentId, ChestnyZnakDocumentInfoState newState, string errorDescription)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateOsuDocumentStateAndErrorDescriptionDocument(documentId, newState, errorDescription);
            }
        }

        public void UpdateStateOsuDocument(Guid documentId, ChestnyZnakDocumentInfoState newState)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateStateOsuDocument(documentId, newState);
            }
        }

        public void UpdateOsuDocumentRequestDateTime(Guid documentId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateOsuDocumentRequestDateTime(documentId);
            }
        }

        public void RemoveOsuDocuments(IReadOnlyCollection<Guid> documentIds)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveOsuDocuments(documentIds);
            }
        }
        #endregion

        #region Withdrawal
        public List<IChestnyZnakWithdrawalDocumentEntityItem> GetAllWithdrawalDocuments()
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetAllWithdrawalDocuments();
            }
        }

        /// <summary>
        /// Returns nothing, unlike CreateNewOsuDocument. markCodes is a single string forwarded
        /// unchanged.
        /// </summary>
        public void CreateWithdrawalDocument(DateTime creationDateTime, WithdrawalReason withdrawalReason, ProductGroup productGroup, string markCodes)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.CreateWithdrawalDocument(creationDateTime, withdrawalReason, productGroup, markCodes);
            }
        }

        public void UpdateWithdrawalDocumentStateAndChestnyZnakDocumentId(Guid documentId, ChestnyZnakDocumentInfoState newState, Guid chestnyZnakDocumentId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateWithdrawalDocumentStateAndChestnyZnakDocumentId(documentId, newState, chestnyZnakDocumentId);
            }
        }

        public void UpdateWithdrawalDocumentStateAndErrorDescriptionDocument(Guid documentId, ChestnyZnakDocumentInfoState newState, string errorDescription)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateWithdrawalDocumentStateAndErrorDescriptionDocument(documentId, newState, errorDescription);
            }
        }

        public void UpdateStateWithdrawalDocument(Guid documentId, ChestnyZnakDocumentInfoState newState)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateStateWithdrawalDocument(documentId, newState);
            }
        }

        public void UpdateWithdrawalDocumentRequestDateTime(Guid documentId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateWithdrawalDocumentRequestDateTime(documentId);
            }
        }

        public void RemoveWithdrawalDocuments(IReadOnlyCollection<Guid> documentIds)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveWithdrawalDocuments(documentIds);
            }
        }
        #endregion

        /// <summary>
        /// Обнуляет объёмы Taps и удаляет информацию о продуктах.
        /// </summary>
        public void ClearTapsVolumesAndProducts()
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.ClearTapsVolumesAndProducts();
            }
        }

        /// <summary>
        /// Возвращает все информации о продуктах.
        /// </summary>
        public IList<IMenuItemProductInfoEntityItem> GetAllMenuItemProductInfos()
        {
            using (var dataContext = GetDataContext())
            {
                // ToList copies the result before the context is disposed, and no
                // AlcoholProductType filter is applied, unlike the per-type getters above.
                return dataContext.GetAllMenuItemProductInfos().ToList();
            }
        }

        #region Упакованное пиво

        public List<IPackedBeerMarkSaleEntityItem> GetAllPackedBeerMarkSales()
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetAllPackedBeerMarkSales();
            }
        }

        public List<IPackedBeerMarkSaleEntityItem> GetPackedBeerMarkSalesSendToEgais()
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetPackedBeerMarkSalesSendToEgais();
            }
        }

        /// <summary>
        /// amount is an int here, unlike the decimal amount in CreateCommonMarkSale.
        /// </summary>
        public void CreatePackedBeerMarkSales(Guid productId, DateTime saleDateTime, Guid orderId, string cafeSessionNumber, int amount)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.CreatePackedBeerMarkSales(productId, saleDateTime, orderId, cafeSessionNumber, amount);
            }
        }

        /// <summary>
        /// Removal takes only the order id; no product or session narrows it.
        /// </summary>
        public void RemovePackedBeerMarksByOrderId(Guid orderId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemovePackedBeerMarksByOrderId(orderId);
            }
        }

        /// <summary>
        /// All listed ids receive the same egaisSendState, in the same way as
        /// UpdateKegDocumentEgaisSendState.
        /// </summary>
        public void UpdateBeerMarkSaleEgaisSendState(List<Guid> documentIds, EgaisSendState egaisSendState)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateBeerMarkSaleEgaisSendState(documentIds, egaisSendState);
            }
        }

        #endregion

        #region Отправка в сервер

        public IList<IOrderSaleDataEntityItem> GetOrderSaleData(Guid orderId)
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetOrderSaleData(orderId);
            }
        }

        public IList<IOrderSaleDataEntityItem> GetAllOrderSaleData()
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetAllOrderSaleData();
            }
        }

        public void AddOrderSaleData(IReadOnlyCollection<IOrderSaleDataEntityItem> orderSaleDataEntityItems)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.AddOrderSaleData(orderSaleDataEntityItems);
            }
        }

        /// <summary>
        /// Each tuple carries an entity id and two int volumes, closed-order and cocktail, sent
        /// together in one call.
        /// </summary>
        public void UpdateOrderSaleData(IReadOnlyCollection<(Guid Id, int ClosedVolume, int CocktailsVolume)> orderSaleDataEntityItems)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateOrderSaleData(orderSaleDataEntityItems);
            }
        }

        public void RemoveOrderSaleData(IReadOnlyCollection<Guid> orderSaleDataIds)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveOrderSaleData(orderSaleDataIds);
            }
        }

        /// <summary>
        /// The ids are forwarded in one call; an empty collection is passed on unchanged.
        /// </summary>
        public void SetSentToServerData(IReadOnlyCollection<Guid> entityIds)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.SetSentToServerData(entityIds);
            }
        }

        #endregion

        #region Локальные источники объема

        public IReadOnlyCollection<ILocalReturnVolumeEntityItem> GetLocalReturnVolumes()
        {
            using (var dataContext = GetDataContext())
            {
                // Forwards to GetLocalReturnVolume on the context, whose name is singular.
                return dataContext.GetLocalReturnVolume();
            }
        }

        public void AddLocalReturnVolumes(IReadOnlyCollection<ILocalReturnVolumeEntityItem> entityItems)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.AddLocalReturnVolumes(entityItems);
            }
        }

        /// <summary>
        /// params lets callers list the tuples directly; called with no arguments, an empty array
        /// reaches the context.
        /// </summary>
        public void UpdateLocalReturnVolumes(params (Guid ProductId, int Volume)[] productVolumes)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateLocalReturnVolumes(productVolumes);
            }
        }

        /// <summary>
        /// params works as in UpdateLocalReturnVolumes; with no ids, an empty array is forwarded.
        /// </summary>
        public void DeleteLocalReturnVolumes(params Guid[] productIds)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.DeleteLocalReturnVolumes(productIds);
            }
        }

        #endregion
    }
}
