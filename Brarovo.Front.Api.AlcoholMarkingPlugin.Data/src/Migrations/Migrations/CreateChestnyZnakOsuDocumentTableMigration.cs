/*
 * Creates the ChestnyZnakOsuDocument table. It has a UniqueIdentifier Id primary key, creation and
 * request timestamps, a product group, an optional DocumentId, a state and error text, and the
 * migration skips all work when the table already exists.
 */
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
    internal class CreateChestnyZnakOsuDocumentTableMigration : BaseMigration
    {
        public CreateChestnyZnakOsuDocumentTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
        { }

        public override void Execute(StorageDataContext context)
        {
            var table = "ChestnyZnakOsuDocument";
            // This early exit matters because the runner executes every migration on every pass,
            // including on databases that were already migrated.
            if (TableExists(context, table))
            {
                Log.Info($"Table: {table} already exists, exiting execution!");
                return;
            }

            const string idColumn = "Id";

            // ProductGroup is stored as text here, while the withdrawal document table declares it
            // as INT.
            context.Execute($"CREATE TABLE IF NOT EXISTS {table} ({idColumn} UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, CreationDateTime DATETIME NOT NULL, " +
                $"RequestDateTime DATETIME, ProductGroup NVARCHAR(4000) NOT NULL, DocumentId UNIQUEIDENTIFIER, State INT NOT NULL, ErrorDescription NVARCHAR(4000))");

            Log.Info("Success");
        }
    }
}
