/*
 * Keeps the plugin's local data in a SQLite file under a given root folder and exposes it through
 * several operation interfaces. Construction runs under a process-wide lock. It registers
 * Guid-as-lowercase-text mappings, creates the folder and all entity tables when the file is
 * missing, and copies data from a legacy SQL CE file found beside it before renaming that file. It
 * then brings the stored version number up to the migrations runner's current one. After that,
 * most public methods open a fresh StorageDataContext from the shared connection string, delegate
 * to its matching method, and dispose it before returning.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Mapping;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data
{
    /// <summary>
    /// Storage
    /// </summary>
    public class AlcoholMarkingPluginStorage :
        IKegTapAndAmountDbOperations,
        IOpenForBottlingDbOperations,
        ICommonMarkDbOperations,
        ICommonDbOperations,
        IOrderSaleDataDbOperations,
        ILocalReturnVolumeDbOperations,
        IPackedBeerMarkSaleDbOperations
    {
        /// <summary>
        /// Template for the legacy SQL CE connection. {0} is replaced with the full path of the
        /// .sdf file, and the result is used only as the source side of the one-time migration in
        /// the constructor.
        /// </summary>
        private const string SqlCeConnectionStringFormat =
            "Persist Security Info = False; Data Source = {0}; File Mode = 'Read Write'; Max Database Size = 2048; SSCE:Default Lock Timeout=300000; Flush interval = 1";
        /// <summary>
        /// Shared base name for both files. The SQLite file is this plus ".db" and the legacy file
        /// is this plus ".sdf", and both sit directly in the root folder. So
        /// AlcoholMarkingPluginStorage.db is looked for next to AlcoholMarkingPluginStorage.sdf.
        /// </summary>
        private const string DbName = "AlcoholMarkingPluginStorage";
        private const string SqliteDbExtension = ".db";
        private const string DbFileName = DbName + SqliteDbExtension;
        private const string SqlCeDbExtension = ".sdf";

        /// <summary>
        /// Root folder passed to the constructor. CreateDirectory creates it on demand before the
        /// database file is touched.
        /// </summary>
        private readonly string storageFolderPath;
        /// <summary>
        /// Full path of the SQLite file. Whether it exists decides if tables are created in
        /// CreateDatabase and if version handling runs in ProceedDataMigration.
        /// </summary>
        private readonly string databaseFileFullPath;
        /// <summary>
        /// Only DataSource is set, so every context and the migrator target open this one file with
        /// the provider's other settings left as the builder defaults them.
        /// </summary>
        private readonly SQLiteConnectionStringBuilder connectionStringBuilder;

        /// <summary>
        /// Resolved from the container on first use. The constructor already logs through it, so
        /// ILogAlcoholMarkingPlugin must be registered in ContainerService before any instance is
        /// created, or construction fails.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() =>
            ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

        /// <summary>
        /// Resolved only when ProceedDataMigration finds the database file, which is the last step
        /// of the constructor.
        /// </summary>
        private readonly Lazy<MigrationsRunner> migrationsRunner = new Lazy<MigrationsRunner>(() =>
            ContainerService.Instance.Resolve<MigrationsRunner>());

        /// <summary>
        /// Static, so construction is serialized across all instances in the process. The global
        /// mapping changes, table creation and the legacy copy never run for two instances at once.
        /// The public data methods below don't take this lock.
        /// </summary>
        private static readonly object SyncDbCreation = new object();

        /// <summary>
        /// Создать экземпляр класса <see cref="AlcoholMarkingPluginStorage"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="rootFolderName"/> is <see langword="null"/></exception>
        public AlcoholMarkingPluginStorage(string rootFolderName)
        {
            // Only null is rejected here; any other value is used as given for both file paths.
            storageFolderPath = rootFolderName ?? throw new ArgumentNullException(nameof(rootFolderName));

            databaseFileFullPath = Path.Combine(storageFolderPath, DbFileName);
            // The SQLite connection string is built once here and reused by GetDataContext and by
            // the migrator as its target.
            connectionStringBuilder = new SQLiteConnectionStringBuilder { DataSource = databaseFileFullPath };

            // The legacy file is looked for in the same root folder under the same base name, with
            // the .sdf extension instead of .db.
            var dbCeFilePath = Path.Combine(rootFolderName, DbName + SqlCeDbExtension);

            lock (SyncDbCreation)
            {
                // Runs before the legacy check so that the SQLite file and its tables exist by the
                // time ContainsVersionDb is queried and the migrator writes into them.
                PrepareEnvironment();

                // Stays false unless both the copy from the legacy file and its rename succeed. It
                // chooses the branch taken in ProceedDataMigration.
                var isOldDbMigrated = false;

                if (File.Exists(dbCeFilePath))
                {
                    var isOldDbExist = false;

                    try
                    {
                        using (var dataContext = GetDataContext())
                        {
                            // The legacy data counts as not yet copied exactly when
                            // ContainsVersionDb returns false. The negation turns that into
                            // isOldDbExist = true.
                            isOldDbExist = !dataContext.ContainsVersionDb();
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed check is logged and leaves isOldDbExist false. Startup then
                        // continues without reading or renaming the legacy file.
                        log.Value.Error("VersionDb table not found!", e);
                    }

                    if (isOldDbExist)
                    {
                        try
                        {
                            log.Value.Info("Starting db migration from SqlCe to Sqlite");

                            // The source is the formatted SQL CE string for the .sdf path. The
                            // target is the same SQLite connection string the contexts use, so the
                            // copied rows land in the file the rest of the class reads.
                            var dbMigrator = new AlcoholMarkingPluginDbMigrator(
                                string.Format(SqlCeConnectionStringFormat, dbCeFilePath),
                                connectionStringBuilder.ConnectionString);

                            dbMigrator.Migrate();

                            log.Value.Info("Db migration completed in success");

                            // Renaming to .bak makes File.Exists false on the next start, so the
                            // copy runs once per legacy file. File.Move throws if a file with the
                            // .bak name already exists, and that exception ends in the catch
                            // below.
                            File.Move(dbCeFilePath, dbCeFilePath + ".bak");

                            // Set only after both the copy and the rename succeed. It makes
                            // ProceedDataMigration write the current version number instead of
                            // running migrations.
                            isOldDbMigrated = true;

                            log.Value.Info("Backed up old db");
                        }
                        catch (Exception e)
                        {
                            // The failure text from ExceptionMessages goes only to the log. The
                            // DatabaseException thrown next carries just the localized UI text and
                            // no inner exception, so the log is where the cause is found.
                            log.Value.ErrorFormat("Database migration failed {0}", e.ExceptionMessages());
                            throw new Core.Exceptions.DatabaseException(UIResources.DatabaseError);
                        }
                    }
                }

                // Runs whether or not a legacy file was found. isOldDbMigrated is true only when
                // the copy above completed.
                ProceedDataMigration(isOldDbMigrated);
            }
        }

        /// <summary>
        /// Any exception from mapping setup or table creation is logged and rethrown as
        /// DatabaseException with the localized UI text, which aborts the constructor. "Db created"
        /// is logged after success even when the file already existed and nothing was created.
        /// </summary>
        private void PrepareEnvironment()
        {
            try
            {
                log.Value.Info("Path to db: " + databaseFileFullPath);
                log.Value.Info("Connection string: " + connectionStringBuilder.ConnectionString);

                log.Value.Info("Starting db creation");

                SetDefaultMappings();
                CreateDatabase();
            }
            catch (Exception e)
            {
                log.Value.ErrorFormat("Database operation failed: {0}", e.ExceptionMessages());
                throw new Core.Exceptions.DatabaseException(UIResources.DatabaseError);
            }

            log.Value.Info("Db created");
        }

        /// <summary>
        /// Changes MappingSchema.Default, the process-wide LinqToDB schema. The conversions
        /// therefore apply to every context in the process, not just this class's, and are
        /// registered again on each construction.
        /// </summary>
        private void SetDefaultMappings()
        {
            var mappingSchema = MappingSchema.Default;
            // Declares both Guid and Guid? as DataType.Guid so that columns of either type are
            // mapped the same way.
            mappingSchema.SetDataType(typeof(Guid), DataType.Guid);
            mappingSchema.SetDataType(typeof(Guid?), DataType.Guid);

            // Guid parameters are sent as lowercase text while still typed as DataType.Guid.
            // Values written and values compared in query filters then share one text form.
            mappingSchema.SetConvertExpression<Guid, DataParameter>(g => new DataParameter
            {
                Value = g.ToString().ToLower(), 
                DataType = DataType.Guid    
            });

            // A null Guid? becomes a parameter whose value is null, still typed as DataType.Guid;
            // a present value gets the same lowercase text as above.
            mappingSchema.SetConvertExpression<Guid?, DataParameter>(g => new DataParameter
            {
                Value = g.HasValue ? g.Value.ToString().ToLower() : null,
                DataType = DataType.Guid
            });
            
            // Converting a Guid or Guid? to string yields the same lowercase text; a null Guid?
            // stays null.
            mappingSchema.SetConvertExpression<Guid, string>(g => g.ToString().ToLower());
            mappingSchema.SetConvertExpression<Guid?, string>(g => g == null ? null : g.Value.ToString().ToLower());
        }

        /// <summary>
        /// Skipped entirely when the SQLite file is absent. One context is shared by the version
        /// write, the version read and all migrations run from here.
        /// </summary>
        private void ProceedDataMigration(bool isOldDbMigrated)
        {
            if (File.Exists(databaseFileFullPath))
            {
                using (var dataContext = GetDataContext())
                {
                    if (!isOldDbMigrated)
                    {
                        log.Value.Info("Checking data migration on existing db: " + databaseFileFullPath);

                        // The current migration number is handed to AddVersionDb before the stored
                        // number is read back. The number returned by GetVersionDb alone decides
                        // whether migrations run.
                        dataContext.AddVersionDb(migrationsRunner.Value.CurrentDbMigrationNumber);
                        var checkVersionDbNumber = dataContext.GetVersionDb();

                        // When the numbers match, the method returns early, so "Updated db
                        // version" is not logged in that case.
                        if (migrationsRunner.Value.CurrentDbMigrationNumber == checkVersionDbNumber)
                        {
                            log.Value.Info(
                                $"No data migration required, current migration number: {checkVersionDbNumber}");
                            return;
                        }

                        log.Value.Info(
                            $"Migrating data from {checkVersionDbNumber}, to {migrationsRunner.Value.CurrentDbMigrationNumber}");
                        // For example, if GetVersionDb returns 3 and the runner's current number
                        // is 5, RunMigrations starts from 3 on this same context. The log line
                        // below then reports version 5.
                        migrationsRunner.Value.RunMigrations(checkVersionDbNumber, dataContext);
                    }
                    else
                    {
                        // After a fresh copy from the legacy file, the version is set straight to
                        // the current number and no migrations are run.
                        dataContext.UpdateVersionDb(migrationsRunner.Value.CurrentDbMigrationNumber);
                    }

                    log.Value.Info($"Updated db version to {migrationsRunner.Value.CurrentDbMigrationNumber}");
                }
            }
        }

        /// <summary>
        /// Each call builds a new context from the shared connection string. Every caller in this
        /// class disposes it with using, so no context outlives the method that opened it.
        /// </summary>
        private StorageDataContext GetDataContext() => new StorageDataContext(connectionStringBuilder.ConnectionString);

        /// <summary>
        /// Создать БД, если её нет
        /// </summary>
        private void CreateDatabase()
        {
            log.Value.Info("Creating DB");

            // Does nothing when the folder already exists; otherwise it creates the folder
            // together with any missing parent folders.
            Directory.CreateDirectory(storageFolderPath);

            // Tables are created only for a new file. An existing file gets no new tables from
            // this path, even when entity classes were added since it was created.
            if (!File.Exists(databaseFileFullPath))
            {
                EnsureCreatedAllDbEntityTables();
            }
        }

        /// <summary>
        /// Entity types come only from assemblies already loaded in the AppDomain whose full name
        /// starts with the plugin prefix, so an entity assembly not yet loaded adds no tables. A
        /// type qualifies when it is a concrete class in the Entity namespace or one below it,
        /// implements IDbEntity and carries TableAttribute, directly or inherited. A type that
        /// fails to load makes GetTypes throw, and from CreateDatabase that becomes a
        /// DatabaseException.
        /// </summary>
        public void EnsureCreatedAllDbEntityTables()
        {
            using (var dataContext = GetDataContext())
            {
                // Matched as a prefix, so sub-namespaces of this one are included as well.
                const string targetNamespace = "Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity";

                // Выборка классов с атрибутом TableAttribute, и в указанном namespace
                // Глупо явно перечислять all db entity tables, получаем список классов из своей же кодовой базы
                var dbEntityDescriptorTypesList = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => a.FullName.StartsWith("Brarovo.Front.Api.AlcoholMarkingPlugin"))
                    .SelectMany(a => a.GetTypes())
                    .Where(t => t.IsClass
                                && !t.IsAbstract
                                && t.Namespace != null
                                && t.Namespace.StartsWith(targetNamespace)
                                && typeof(IDbEntity).IsAssignableFrom(t)
                                && t.GetCustomAttributes(typeof(TableAttribute), true).Any()).ToList();

                // Определяем первый generic-метод с нужным кол-вом и типом параметров
                var createTableMethod = typeof(DataExtensions).GetMethods()
                    .FirstOrDefault(m =>
                        (m.Name == "CreateTable") && (m.IsGenericMethod) && (m.GetParameters().Length == 2) &&
                        (m.GetParameters()[1].ParameterType.Name == "CreateTableOptions"));

                // The reflected CreateTable is the first generic DataExtensions overload with two
                // parameters whose second is CreateTableOptions. All table creations share this
                // one transaction. If any of them throws, the transaction is disposed without
                // Commit.
                using (var transaction = dataContext.BeginTransaction())
                {
                    foreach (var entityType in dbEntityDescriptorTypesList)
                    {
                        // Closes the generic method over the entity type, giving the same call as
                        // CreateTable<TEntity> written by hand.
                        var genericMethod = createTableMethod.MakeGenericMethod(entityType);
                        // Only the last argument is set. TableOptions.CreateIfNotExists leaves
                        // tables that already exist as they are, so a repeated call doesn't fail
                        // on them.
                        var createTableOpts =
                            new CreateTableOptions(null, null, null, null, null, null, TableOptions.CreateIfNotExists);
                        // Invoked with a null target because the extension method is static, and
                        // the context is passed as its first argument. Exceptions thrown inside
                        // arrive wrapped in TargetInvocationException.
                        genericMethod.Invoke(null, new object[] { dataContext, createTableOpts });
                    }
                    transaction.Commit();
                }
            }
        }

        /// <inheritdoc />
        public void AddTap(string name)
        {
            // Most methods below follow this shape: one context per call, one delegated call,
            // dispose on exit. No transaction spans two of these calls, so callers that combine
            // several of them get separate writes.
            using (var dataContext = GetDataContext())
            {
                dataContext.AddTap(name);
            }
        }

        /// <inheritdoc />
        public void RemoveTap(Guid tapId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveTap(tapId);
            }
        }

        /// <inheritdoc />
        public void EditTapName(Guid tapId, string name)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.EditTapName(tapId, name);
            }
        }

        /// <inheritdoc />
        public Guid AddKegOnTap(Guid tapId, Guid productId, string markCode, DateTime dateTime, int? expiration, decimal? volume)
        {
            using (var dataContext = GetDataContext())
            {
                // Two writes on one context with no explicit transaction here. The keg is recorded
                // with a null volume turned into 0, while the document below still receives the
                // original nullable volume.
                dataContext.AddKegOnTap(tapId, productId, markCode, dateTime, expiration, volume.GetValueOrDefault());

                // Expiration is counted in hours from dateTime. A dateTime of 10:00 with
                // expiration 48 gives 10:00 two days later, and a null expiration gives a null
                // expiration date. The Guid returned is the id from CreateNewDocument.
                return dataContext.CreateNewDocument(productId, markCode, dateTime, expiration == null ? (DateTime?)null : dateTime.AddHours(expiration.Value), volume);
            }
        }

        /// <inheritdoc />
        public Guid RecreateDraughtBeerDocument(Guid productId, string markCode, DateTime connectionDateTime, DateTime? expirationDateTime, Guid baseDocument, decimal? volume)
        {
            using (var dataContext = GetDataContext())
            {
                // The nullable expirationDateTime and volume are passed through unchanged; the
                // base document id is handed on alongside the new data.
                return dataContext.RecreateDraughtBeerDocument(productId, markCode, connectionDateTime, expirationDateTime, baseDocument, volume);
            }
        }

        public void CreateDraughtBeerWithdrawalDocument(string commodityMark, DateTime creationDateTime, Guid draughtBeerDocumentId)
        {
            using (var dataContext = GetDataContext())
            {
                // The commodity mark and the draught beer document id are passed as given to the
                // context, which creates the withdrawal record.
                dataContext.CreateDraughtBeerWithdrawalDocument(commodityMark, creationDateTime, draughtBeerDocumentId);
            }
        }

        /// <inheritdoc />
        public void RemoveKegFromTap(Guid tapId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveKegFromTap(tapId);
            }
        }

        /// <inheritdoc />
        public IList<ITapKegEntityItem> GetAllKegTaps()
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetAllKegTaps();
            }
        }

        /// <inheritdoc />
        public ITapKegEntityItem GetTapById(Guid id)
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetTapById(id);
            }
        }

        /// <inheritdoc />
        public IList<IOpenForBottlingEntityItem> GetAllOpenForBottlingProducts()
        {
            using (var dataContext = GetDataContext())
            {
                // The public name speaks of products while the context call is
                // GetAllOpenForBottlingTaps; the list comes back as returned by the context.
                return dataContext.GetAllOpenForBottlingTaps();
            }
        }
        
        /// <summary>
        /// Удалить открытия под розлив со статусом "Упаковано".
        /// </summary>
        /// <param name="bottleIds">Айдишники открытий, сохраненных как ключ sk.</param>
        public void RemoveOpenForBottling(IReadOnlyCollection<Guid> bottleIds)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveOpenForBottling(bottleIds);
            }
        }

        /// <inheritdoc />
        public void BlockStrongAlcoholClosedOrderVolumes(
            IReadOnlyList<(string ExciseStamp, decimal VolumeIntoClosedOrder)> volumesIntoClosedOrder, DateTime? lastOperationDate)
        {
            using (var dataContext = GetDataContext())
            {
                // Each tuple pairs an excise stamp with the volume poured into closed orders. The
                // optional lastOperationDate is passed on as given, null included.
                dataContext.BlockStrongAlcoholClosedOrderVolumes(volumesIntoClosedOrder, lastOperationDate);
            }
        }

        /// <inheritdoc />
        public void BlockStrongAlcoholCocktailVolumes(
            IReadOnlyList<(string ExciseStamp, decimal VolumeIntoCocktails)> volumesIntoCocktails, DateTime? lastOperationDate)
        {
            using (var dataContext = GetDataContext())
            {
                // Same shape as the closed-order variant, with volumes used in cocktails instead.
                dataContext.BlockStrongAlcoholCocktailVolumes(volumesIntoCocktails, lastOperationDate);
            }
        }

        /// <inheritdoc />
        public DateTime? GetExciseStampOpenedDate(Guid? productId, string exciseStamp, bool? isCocktailsVolume)
        {
            using (var dataContext = GetDataContext())
            {
                // All three filters are nullable and reach the context unchanged.
                return dataContext.GetExciseStampOpenedDate(productId, exciseStamp, isCocktailsVolume);
            }
        }

        /// <summary>
        /// Добавить открытия под розлив.
        /// </summary>
        public void AddOpenForBottling(
            Guid productId, string productName, List<string> exciseStamps, string ean, DateTime openingDate, decimal volume)
        {
            using (var dataContext = GetDataContext())
            {
                // The public name says open for bottling while the context call is
                // AddStrongAlcohol; all excise stamps in the list share one product, EAN, opening
                // date and volume.
                dataContext.AddStrongAlcohol(productId, productName, exciseStamps, ean, openingDate, volume);
            }
        }

        /// <inheritdoc />
        public IList<IMenuItemProductInfoEntityItem> GetStrongAlcoholMenuItemProductInfos()
        {
            using (var dataContext = GetDataContext())
            {
                // Keeps only StrongAlcohol entries. ToList runs before the context is disposed, so
                // the returned list is fully read while the connection is still open.
                return dataContext.GetAllMenuItemProductInfos()
                    .Where(x => x.AlcoholProductType == AlcoholProductType.StrongAlcohol).ToList();
            }
        }

        /// <inheritdoc />
        public bool IsEnoughVolume(Guid productId, string exciseStamp, decimal volume, bool isCocktailsVolume)
        {
            using (var dataContext = GetDataContext())
            {
                // Unlike GetExciseStampOpenedDate, the cocktail flag here is not nullable, so
                // every check names one of the two volume kinds.
                return dataContext.IsEnoughVolume(productId, exciseStamp, volume, isCocktailsVolume);
            }
        }

        /// <inheritdoc />
        public void ChangeExciseStampVolume(string exciseStamp, decimal volume)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.ChangeExciseStampVolume(exciseStamp, volume);
            }
        }

        /// <inheritdoc />
        public void ChangeExciseStampVolumeAndProduct(Guid productId, string name, string exciseStamp, decimal volume)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.ChangeExciseStampVolumeAndProduct(productId, name, exciseStamp, volume);
            }
        }

        /// <inheritdoc />
        public IList<IMenuItemProductInfoEntityItem> GetCocktailLiquorMenuItemProductInfos()
        {
            using (var dataContext = GetDataContext())
            {
                // Same pattern as the strong-alcohol list, keeping only CocktailLiquor entries and
                // reading them before disposal.
                return dataContext.GetAllMenuItemProductInfos()
                    .Where(x => x.AlcoholProductType == AlcoholProductType.CocktailLiquor).ToList();
            }
        }

        /// <inheritdoc />
        public void UpdateExciseStampsAvailabilityInUtm(IReadOnlyCollection<string> exciseStamps, bool isActiveInUtm)
        {
            using (var dataContext = GetDataContext())
            {
                // The UTM, Front and sent-to-server flags are each updated by their own method,
                // and each sets one flag value for the whole batch of stamps.
                dataContext.UpdateExciseStampsAvailabilityInUtm(exciseStamps, isActiveInUtm);
            }
        }

        /// <inheritdoc />
        public void UpdateExciseStampsAvailabilityInFront(IReadOnlyCollection<string> exciseStamps, bool isActiveInFront)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateExciseStampsAvailabilityInFront(exciseStamps, isActiveInFront);
            }
        }
        
        /// <inheritdoc />
        public void UpdateExciseStampsIsSentToServer(IReadOnlyCollection<string> exciseStamps, bool isSentToServer)
        {
            // A using declaration disposes the context when the method returns, the same as the
            // block form used above.
            using var dataContext = GetDataContext();
            dataContext.UpdateExciseStampsIsSentToServer(exciseStamps, isSentToServer);
        }

        /// <inheritdoc />
        public void AddAmount(decimal value)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.AddAmount(value);
            }
        }

        /// <inheritdoc />
        public void RemoveAmount(Guid amountId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveAmount(amountId);
            }
        }

        /// <inheritdoc />
        public IList<IAmountEntityItem> GetAllAmounts()
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetAllAmounts();
            }
        }

        /// <inheritdoc />
        public void UpdateStateDocument(Guid documentId, ChestnyZnakDocumentInfoState newState)
        {
            using (var dataContext = GetDataContext())
            {
                // Plain documents have parallel state, request-time and removal methods under the
                // Osu and Withdrawal names further down, each delegating to its own context
                // method.
                dataContext.UpdateStateDocument(documentId, newState);
            }
        }

        /// <inheritdoc />
        public void UpdateStateDocumentAndChestnyZnakDocumentId(Guid documentId,
            ChestnyZnakDocumentInfoState newState, Guid chestnyZnakDocumentId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateStateDocumentAndChestnyZnakDocumentId(documentId, newState, chestnyZnakDocumentId);
            }
        }

        /// <inheritdoc />
        public void UpdateStateAndErrorDescriptionDocument(Guid documentId,
            ChestnyZnakDocumentInfoState newState, string errorDescription)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateStateAndErrorDescriptionDocument(documentId, newState, errorDescription);
            }
        }

        /// <inheritdoc />
        public void RemoveDocuments(IReadOnlyCollection<Guid> documentIds)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveDocuments(documentIds);
            }
        }

        /// <inheritdoc />
        public void UpdateKegDocumentEgaisSendState(List<Guid> documentIds, EgaisSendState egaisSendState)
        {
            using (var dataContext = GetDataContext())
            {
                // Sets one EGAIS send state on every listed keg document in a single call.
                dataContext.UpdateKegDocumentEgaisSendState(documentIds, egaisSendState);
            }
        }

        /// <inheritdoc />
        public void UpdateRequestDateTime(Guid documentId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateRequestDateTime(documentId);
            }
        }

        /// <inheritdoc />
        public IList<IChestnyZnakDocumentInfoEntityItem> GetAllDocuments()
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetAllDocuments();
            }
        }
        

        /// <inheritdoc />
        public IList<IChestnyZnakDocumentInfoEntityItem> GetDocumentsByCommodityMark(IReadOnlyCollection<string> commodityMarks)
        {
            using (var dataContext = GetDataContext())
            {
                // The context receives the whole collection of marks in one call.
                return dataContext.GetDocumentsByCommodityMark(commodityMarks);
            }
        }

        /// <inheritdoc />
        public IList<IKegAlcoholProductEntityItem> GetAllKegAlcoholProducts()
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetAllKegAlcoholProduct();
            }
        }

        /// <inheritdoc />
        public void UpdateKegAlcoholProducts(IReadOnlyCollection<Guid> addedProducts, IReadOnlyCollection<Guid> deletedProducts)
        {
            using (var dataContext = GetDataContext())
            {
                // Additions and deletions are passed together as two id collections.
                dataContext.UpdateKegAlcoholProducts(addedProducts, deletedProducts);
            }
        }

        /// <inheritdoc />
        public IList<IMenuItemProductInfoEntityItem> GetKegMenuItemProductInfos()
        {
            using (var dataContext = GetDataContext())
            {
                // Keeps only DraughtBeer entries, the type used for the keg product list, and
                // reads them before the context is disposed.
                return dataContext.GetAllMenuItemProductInfos()
                    .Where(x => x.AlcoholProductType == AlcoholProductType.DraughtBeer).ToList();
            }
        }

        /// <inheritdoc />
        public IList<IMenuItemProductInfoEntityItem> GetPackedBeerAlcoholMenuItemProductInfos()
        {
            using (var dataContext = GetDataContext())
            {
                // Keeps only PackedBeer entries, again read before disposal.
                return dataContext.GetAllMenuItemProductInfos()
                    .Where(x => x.AlcoholProductType == AlcoholProductType.PackedBeer).ToList();
            }
        }

        public void UpdateMenuItemProductInfos(IReadOnlyCollection<IMenuItemProductInfoEntityItem> newProducts)
        {
            using (var dataContext = GetDataContext())
            {
                // Takes whole product info items, while the two methods below change only the
                // IsUse flag or the expiration of a product.
                dataContext.UpdateMenuItemProductInfos(newProducts);
            }
        }

        public void UpdateMenuItemProductInfosIsUse(IReadOnlyCollection<(Guid ProductId, bool IsUse)> productsUpdates)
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
                // The expiration is an int, the same unit that AddKegOnTap adds as hours to the
                // connection time.
                dataContext.ChangeMenuItemProductInfoExpiration(productId, expiration);
            }
        }

        /// <inheritdoc />
        public List<ICommonMarkSaleEntityItem> GetCommonMarkSales()
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetCommonMarkSales();
            }
        }
        
        /// <inheritdoc />
        public void CreateCommonMarkSale(string gtin, Guid productId, decimal amount, DateTime saleDateTime, Guid orderId, 
            string chequeNumber, string cafeSessionNumber, string productGroup)
        {
            using var dataContext = GetDataContext();
            // All eight sale fields go to the context unchanged in one call.
            dataContext.CreateCommonMarkSale(gtin, productId, amount, saleDateTime, orderId, chequeNumber, cafeSessionNumber, productGroup);
        }

        /// <inheritdoc />
        public void UpdateCommonMarkSalesDocumentId(List<(Guid chequeId, Guid documentId)> chequesAndDocumentIds)
        {
            using (var dataContext = GetDataContext())
            {
                // Each tuple links a cheque id to the document id it was sent in; the context
                // method name is singular though it receives the whole list.
                dataContext.UpdateCommonMarkSaleDocumentId(chequesAndDocumentIds);
            }
        }

        /// <inheritdoc />
        public void RemoveCommonMarkSales(IReadOnlyCollection<Guid> saleIds)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveCommonMarkSales(saleIds);
            }
        }

        public void RemoveCommonMarkSale(string gtin, Guid productId, decimal amount, Guid orderId, string cafeSessionNumber)
        {
            using (var dataContext = GetDataContext())
            {
                // The sale is identified by gtin, product, amount, order and session number rather
                // than by an id, unlike RemoveCommonMarkSales above.
                dataContext.RemoveCommonMarkSale(gtin, productId, amount, orderId, cafeSessionNumber);
            }
        }

        /// <inheritdoc />
        public List<IChestnyZnakOsuDocumentEntityItem> GetAllOsuDocuments()
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetAllOsuDocuments();
            }
        }

        /// <inheritdoc />
        public Guid CreateNewOsuDocument(DateTime creationDateTime, string productGroup)
        {
            using (var dataContext = GetDataContext())
            {
                // Returns the id of the new Osu document so callers can track its state afterwards
                // with the methods below.
                return dataContext.CreateNewOsuDocument(creationDateTime, productGroup);
            }
        }

        /// <inheritdoc />
        public void UpdateOsuDocumentStateAndChestnyZnakDocumentId(Guid documentId,
            ChestnyZnakDocumentInfoState newState, Guid chestnyZnakDocumentId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateOsuDocumentStateAndChestnyZnakDocumentId(documentId, newState, chestnyZnakDocumentId);
            }
        }

        /// <inheritdoc />
        public void UpdateOsuDocumentStateAndErrorDescriptionDocument(Guid documentId,
            ChestnyZnakDocumentInfoState newState, string errorDescription)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateOsuDocumentStateAndErrorDescriptionDocument(documentId, newState, errorDescription);
            }
        }

        /// <inheritdoc />
        public void UpdateStateOsuDocument(Guid documentId, ChestnyZnakDocumentInfoState newState)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateStateOsuDocument(documentId, newState);
            }
        }

        /// <inheritdoc />
        public void UpdateOsuDocumentRequestDateTime(Guid documentId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateOsuDocumentRequestDateTime(documentId);
            }
        }

        /// <inheritdoc />
        public void RemoveOsuDocuments(IReadOnlyCollection<Guid> documentIds)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveOsuDocuments(documentIds);
            }
        }

        /// <inheritdoc />
        public List<IChestnyZnakWithdrawalDocumentEntityItem> GetAllWithdrawalDocuments()
        {
            using (var dataContext = GetDataContext())
            {
                return dataContext.GetAllWithdrawalDocuments();
            }
        }

        /// <inheritdoc />
        public void CreateWithdrawalDocument(DateTime creationDateTime, WithdrawalReason withdrawalReason,
            ProductGroup productGroup, string markCodes)
        {
            using (var dataContext = GetDataContext())
            {
                // The mark codes arrive as one string, not a collection, and are stored as passed.
                dataContext.CreateWithdrawalDocument(creationDateTime, withdrawalReason, productGroup, markCodes);
            }
        }

        /// <inheritdoc />
        public void UpdateWithdrawalDocumentStateAndChestnyZnakDocumentId(Guid documentId,
            ChestnyZnakDocumentInfoState newState, Guid chestnyZnakDocumentId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateWithdrawalDocumentStateAndChestnyZnakDocumentId(documentId, newState,
                    chestnyZnakDocumentId);
            }
        }

        /// <inheritdoc />
        public void UpdateWithdrawalDocumentStateAndErrorDescriptionDocument(Guid documentId,
            ChestnyZnakDocumentInfoState newState, string errorDescription)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateWithdrawalDocumentStateAndErrorDescriptionDocument(documentId, newState,
                    errorDescription);
            }
        }

        /// <inheritdoc />
        public void UpdateStateWithdrawalDocument(Guid documentId, ChestnyZnakDocumentInfoState newState)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateStateWithdrawalDocument(documentId, newState);
            }
        }

        /// <inheritdoc />
        public void UpdateWithdrawalDocumentRequestDateTime(Guid documentId)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.UpdateWithdrawalDocumentRequestDateTime(documentId);
            }
        }

        /// <inheritdoc />
        public void RemoveWithdrawalDocuments(IReadOnlyCollection<Guid> documentIds)
        {
            using (var dataContext = GetDataContext())
            {
                dataContext.RemoveWithdrawalDocuments(documentIds);
            }
        }

        /// <inheritdoc />
        public void ClearTapsVolumesAndProducts()
        {
            using (var dataContext = GetDataContext())
            {
                // Clears taps, volumes and products in a single delegated call on one context.
                dataContext.ClearTapsVolumesAndProducts();
            }
        }

        /// <inheritdoc />
        public IList<IMenuItemProductInfoEntityItem> GetAllMenuItemProductInfos()
        {
            using (var dataContext = GetDataContext())
            {
                // Materializes all product infos of every alcohol type before the context is
                // disposed.
                return dataContext.GetAllMenuItemProductInfos().ToList();
            }
        }

        /// <inheritdoc />
        public List<IPackedBeerMarkSaleEntityItem> GetAllPackedBeerMarkSales()
        {
            using var dataContext = GetDataContext();
            return dataContext.GetAllPackedBeerMarkSales();
        }

        /// <inheritdoc />
        public List<IPackedBeerMarkSaleEntityItem> GetPackedBeerMarkSalesSendToEgais()
        {
            using var dataContext = GetDataContext();
            return dataContext.GetPackedBeerMarkSalesSendToEgais();
        }

        /// <inheritdoc />
        public void CreatePackedBeerMarkSales(Guid productId, DateTime saleDateTime, Guid orderId, string cafeSessionNumber, int amount)
        {
            using var dataContext = GetDataContext();
            // The amount is an int here, while common mark sales use decimal amounts.
            dataContext.CreatePackedBeerMarkSales(productId, saleDateTime, orderId, cafeSessionNumber, amount);
        }

        /// <inheritdoc />
        public void RemovePackedBeerMarksByOrderId(Guid orderId)
        {
            using var dataContext = GetDataContext();
            dataContext.RemovePackedBeerMarksByOrderId(orderId);
        }

        public void UpdateBeerMarkSaleEgaisSendState(List<Guid> documentIds, EgaisSendState egaisSendState)
        {
            using var dataContext = GetDataContext();
            // Same idea as UpdateKegDocumentEgaisSendState: one EGAIS send state applied to all
            // listed ids.
            dataContext.UpdateBeerMarkSaleEgaisSendState(documentIds, egaisSendState);
        }

        public IList<IOrderSaleDataEntityItem> GetOrderSaleData(Guid orderId)
        {
            using var dataContext = GetDataContext();
            return dataContext.GetOrderSaleData(orderId);
        }

        public IList<IOrderSaleDataEntityItem> GetAllOrderSaleData()
        {
            using var dataContext = GetDataContext();
            return dataContext.GetAllOrderSaleData();
        }

        public void AddOrderSaleData(IReadOnlyCollection<IOrderSaleDataEntityItem> orderSaleDataEntityItems)
        {
            using var dataContext = GetDataContext();
            dataContext.AddOrderSaleData(orderSaleDataEntityItems);
        }

        public void UpdateOrderSaleData(IReadOnlyCollection<(Guid orderId, int atkSentQuantity, int tmSentQuantity)> orderSaleDataEntityItems)
        {
            using var dataContext = GetDataContext();
            // Each tuple carries an order id with two sent quantities, passed to the context as
            // given.
            dataContext.UpdateOrderSaleData(orderSaleDataEntityItems);
        }

        public void RemoveOrderSaleData(IReadOnlyCollection<Guid> orderSaleDataIds)
        {
            using var dataContext = GetDataContext();
            dataContext.RemoveOrderSaleData(orderSaleDataIds);
        }

        public void SetSentToServerData(IReadOnlyCollection<Guid> entityIds)
        {
            using var dataContext = GetDataContext();
            // Marks the listed entity ids as sent to the server in one call.
            dataContext.SetSentToServerData(entityIds);
        }

        /// <inheritdoc />
        public IReadOnlyCollection<ILocalReturnVolumeEntityItem> GetLocalReturnVolumes()
        {
            using var dataContext = GetDataContext();
            return dataContext.GetLocalReturnVolume();
        }

        /// <inheritdoc />
        public void AddLocalReturnVolumes(IReadOnlyCollection<ILocalReturnVolumeEntityItem> entityItems)
        {
            using var dataContext = GetDataContext();
            dataContext.AddLocalReturnVolumes(entityItems);
        }

        /// <inheritdoc />
        public void UpdateLocalReturnVolumes(params (Guid ProductId, int BalanceVolume)[] productVolumes)
        {
            using var dataContext = GetDataContext();
            // params lets callers pass tuples inline or as an array; with no arguments, an empty
            // array reaches the context.
            dataContext.UpdateLocalReturnVolumes(productVolumes);
        }

        /// <inheritdoc />
        public void DeleteLocalReturnVolumes(params Guid[] productIds)
        {
            using var dataContext = GetDataContext();
            // As with the update above, params passes an empty array when called with no ids.
            dataContext.DeleteLocalReturnVolumes(productIds);
        }
    }
}
