/*
 * Creates the three draft tables for alcohol stock inventarisation: products, their bottles, and
 * the lock row. Execute returns early only when all three tables already exist. Otherwise it runs
 * three CREATE TABLE IF NOT EXISTS statements inside one transaction, so a partly created set gets
 * completed. Success is committed and logged, and any failure is rolled back and rethrown wrapped.
 */
using System;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
    /// <summary>
    /// Миграция — добавляет 3 таблицы Черновика работ по инвентаризации остатков по алкоголю:
    ///   • InventarisationDraftProduct   — по строке на каждый сохранённый товар (ProductId, Name, BottleCount);
    ///   • InventarisationDraftBottle    — по строке на каждую бутылку товара (Id бутылки, BottleNumber, Volume);
    ///   • InventarisationDraftLock      — одна строка (singleton) — кто сейчас редактирует черновик и когда
    ///                                     он последний раз продлевал блокировку / был активен.
    /// Нужна для сохранения/восстановления черновика работ по инвентаризации.
    /// </summary>
    public class CreateInventarisationDraftTablesMigration : BaseMigration
    {
        private const string ProductTableName = "InventarisationDraftProduct";
        private const string BottleTableName = "InventarisationDraftBottle";
        private const string LockTableName = "InventarisationDraftLock";

        public CreateInventarisationDraftTablesMigration(ILogAlcoholMarkingPlugin log) : base(log)
        {
            
        }

        public override void Execute(StorageDataContext context)
        {
            // If even one table is missing, for example Bottle exists but Lock does not, execution
            // falls through and the IF NOT EXISTS guards skip the tables already present.
            if (TableExists(context, ProductTableName) && TableExists(context, BottleTableName) && TableExists(context, LockTableName))
            {
                Log.Info("Tables: InventarisationDraftProduct, InventarisationDraftBottle, InventarisationDraftLock already exist, exiting execution!");
                return;
            }

            // The using block disposes the transaction after either Commit or Rollback.
            using (var transaction = context.BeginTransaction())
            {
                try
                {
                    context.Execute(
                        $"CREATE TABLE IF NOT EXISTS {ProductTableName} (" +
                        "ProductId UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, " +
                        "ProductName NVARCHAR(4000) NOT NULL, " +
                        "BottleCount INT NOT NULL)"
                    );

                    // Bottle rows carry ProductId with no foreign key, and Volume is the only
                    // nullable column, matching the entity's nullable int.
                    context.Execute(
                        $"CREATE TABLE IF NOT EXISTS {BottleTableName} (" +
                        "Id UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, " +
                        "ProductId UNIQUEIDENTIFIER NOT NULL, " +
                        "BottleNumber INT NOT NULL, " +
                        "Volume INT)"
                    );

                    // Every column except Id is nullable, so a lock row can be stored with no
                    // terminal, user or times set.
                    context.Execute(
                        $"CREATE TABLE IF NOT EXISTS {LockTableName} (" +
                        "Id UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, " +
                        "TerminalId UNIQUEIDENTIFIER, " +
                        "DraftLastChangedByTerminalId UNIQUEIDENTIFIER, " +
                        "UserName NVARCHAR(4000), " +
                        "LastRenewalTime DATETIME, " +
                        "LastActivityTime DATETIME)"
                    );

                    transaction.Commit();
                    Log.Info("Success");
                }
                catch (Exception ex)
                {
                    // Rollback runs before the rethrow, and the wrapper keeps the original
                    // exception as InnerException.
                    transaction.Rollback();
                    throw new Exception("Error SQLite: " + ex.Message, ex);
                }
            }
        }
    }
}
