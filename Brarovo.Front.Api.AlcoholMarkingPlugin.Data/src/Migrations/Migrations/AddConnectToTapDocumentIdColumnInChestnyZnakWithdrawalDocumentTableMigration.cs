/*
 * Adds a UniqueIdentifier column named ConnectToTapDocumentId to ChestnyZnakWithdrawalDocument
 * through the inherited AddColumn helper. In runner order it comes after the migration that
 * creates that table.
 */
using System.Data;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	public class AddConnectToTapDocumentIdColumnInChestnyZnakWithdrawalDocumentTableMigration : BaseMigration
	{
		public AddConnectToTapDocumentIdColumnInChestnyZnakWithdrawalDocumentTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
			AddColumn(context, "ChestnyZnakWithdrawalDocument", "ConnectToTapDocumentId", SqlDbType.UniqueIdentifier);
		}
	}
}
