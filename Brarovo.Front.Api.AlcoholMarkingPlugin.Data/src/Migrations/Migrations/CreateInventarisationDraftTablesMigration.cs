/*
 * Creates the three inventory draft tables (products, bottles and a lock record) in one
 * transaction. It skips the work only when all three already exist; otherwise all three CREATE
 * TABLE IF NOT EXISTS statements run, and any table already present is left untouched. If a
 * statement fails, the migration rolls back and throws a wrapped exception, which the runner
 * catches and retries.
 */
using System;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	public class CreateInventarisationDraftTablesMigration : BaseMigration
	{
		/// <summary>
		/// These names are shared by the existence check, the log message and the CREATE
		/// statements, so renaming one here keeps all three in step.
		/// </summary>
		private const string ProductTableName = "InventarisationDraftProduct";
		private const string BottleTableName = "InventarisationDraftBottle";
		private const string LockTableName = "InventarisationDraftLock";

		public CreateInventarisationDraftTablesMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
			// All three must exist to skip the work. If, for example, only the lock table is
			// missing, the transaction still runs, and IF NOT EXISTS turns the other two
			// statements into no-ops.
			if (TableExists(context, ProductTableName) &&
			    TableExists(context, BottleTableName) &&
			    TableExists(context, LockTableName))
			{
				Log.Info($"Tables: {ProductTableName}, {BottleTableName}, {LockTableName} already exist, exiting execution!");
				return;
			}

			// The transaction groups the three statements, so a failure on the second or third
			// undoes any table created earlier in the same block.
			using (DataConnectionTransaction transaction = context.BeginTransaction())
			{
				try
				{
					context.Execute($"CREATE TABLE IF NOT EXISTS {ProductTableName} (ProductId UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, " +
						$"ProductName NVARCHAR(4000) NOT NULL, BottleCount INT NOT NULL)");

					context.Execute($"CREATE TABLE IF NOT EXISTS {BottleTableName} (Id UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, " +
									$"ProductId UNIQUEIDENTIFIER NOT NULL, BottleNumber INT NOT NULL, Volume INT)");

					context.Execute($"CREATE TABLE IF NOT EXISTS {LockTableName} (Id UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, " +
									$"TerminalId UNIQUEIDENTIFIER, DraftLastChangedByTerminalId UNIQUEIDENTIFIER, UserName NVARCHAR(4000), " +
									$"LastRenewalTime DATETIME, LastActivityTime DATETIME)");

					transaction.Commit();
					Log.Info("Success");
				}
				catch (Exception ex)
				{
					// Rollback comes before the rethrow. The new exception prefixes "Error SQLite:
					// " to the message and keeps the original as the inner exception for the
					// runner's log.
					transaction.Rollback();
					throw new Exception("Error SQLite: " + ex.Message, ex);
				}
			}
		}
	}
}
