/*
 * Makes ExpirationDateTime in ChestnyZnakDocumentInfo nullable by passing "DATETIME NULL" as the
 * new column type text to the inherited AlterColumn helper.
 */
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	public class SetExpirationColumnCanBeNullChestnyZnakDocumentInfoTableMigration : BaseMigration
	{
		public SetExpirationColumnCanBeNullChestnyZnakDocumentInfoTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
			AlterColumn(context, "ChestnyZnakDocumentInfo", "ExpirationDateTime", "DATETIME NULL");
		}
	}
}
