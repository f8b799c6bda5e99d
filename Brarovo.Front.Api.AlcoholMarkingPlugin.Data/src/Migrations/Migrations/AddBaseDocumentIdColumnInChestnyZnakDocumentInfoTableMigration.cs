/*
 * Adds a UniqueIdentifier column named BaseDocumentId to the ChestnyZnakDocumentInfo table. It
 * passes the table, the column and the SQL type to the inherited AddColumn helper, with no extra
 * value argument.
 */
using System.Data;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
    public class AddBaseDocumentIdColumnInChestnyZnakDocumentInfoTableMigration : BaseMigration
    {
        public AddBaseDocumentIdColumnInChestnyZnakDocumentInfoTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
        { }

        public override void Execute(StorageDataContext context)
        {
            AddColumn(context, "ChestnyZnakDocumentInfo", "BaseDocumentId", SqlDbType.UniqueIdentifier);
        }
    }
}
