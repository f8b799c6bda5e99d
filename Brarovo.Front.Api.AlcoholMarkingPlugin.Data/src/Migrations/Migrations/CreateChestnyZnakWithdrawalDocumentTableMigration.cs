/*
 * Creates the ChestnyZnakWithdrawalDocument table. Its columns are a UniqueIdentifier Id primary
 * key, timestamps, an INT withdrawal reason and product group, the commodity marks text, an
 * optional DocumentId, the state and the error text; it returns early when the table is already
 * present.
 */
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
    public class CreateChestnyZnakWithdrawalDocumentTableMigration : BaseMigration
    {
        public CreateChestnyZnakWithdrawalDocumentTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
        { }

        public override void Execute(StorageDataContext context)
        {
            var table = "ChestnyZnakWithdrawalDocument";
            // The runner executes every migration on each pass, so this check is what makes a
            // repeated run end after a log line.
            if (TableExists(context, table))
            {
                Log.Info($"Table: {table} already exists, exiting execution!");
                return;
            }

            const string idColumn = "Id";

            // CommodityMarks and ErrorDescription start as NVARCHAR(4000), and two later
            // migrations in the runner list change them to NTEXT.
            context.Execute($"CREATE TABLE IF NOT EXISTS {table} ({idColumn} UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, CreationDateTime DATETIME NOT NULL, " +
				$"RequestDateTime DATETIME, WithdrawalReason INT NOT NULL, ProductGroup INT NOT NULL, CommodityMarks NVARCHAR(4000) NOT NULL, DocumentId UNIQUEIDENTIFIER, " +
                $"State INT NOT NULL, ErrorDescription NVARCHAR(4000))");

            Log.Info("Success");
        }
    }
}
