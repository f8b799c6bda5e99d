/*
 * Creates the ChestnyZnakOsuDocument table, keyed by a GUID Id, with creation time, product group,
 * an integer State, and optional request time, document id and error text.
 */
using Brarovo.Data;
using Brarovo.Data.Migrations;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
    [MigrationNumber(6)]
    class CreateChestnyZnakOsuDocumentTable : BaseMigration
    {
        public override void Execute(StorageDataContext context)
        {
            const string newTable = "ChestnyZnakOsuDocument";
            const string id = "Id";

            // RequestDateTime, DocumentId and ErrorDescription are the only nullable columns, so a
            // row needs just Id, CreationDateTime, ProductGroup and State.
            context.ExecuteCommand($"CREATE TABLE {newTable} " +
                                   $"({id} UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, " +
                                   "CreationDateTime DATETIME NOT NULL, " +
                                   "RequestDateTime DATETIME, " +
                                   "ProductGroup NVARCHAR(4000) NOT NULL, " +
                                   "DocumentId UNIQUEIDENTIFIER, " +
                                   "State INT NOT NULL, " +
                                   "ErrorDescription NVARCHAR(4000))");
        }
    }
}
