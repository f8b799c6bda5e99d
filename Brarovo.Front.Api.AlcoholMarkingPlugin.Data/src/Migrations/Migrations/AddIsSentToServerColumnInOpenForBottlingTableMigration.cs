/*
 * Adds a Bit column named IsSentToServer to OpenForBottling with the extra argument "0". The
 * OrderSaleData migration that adds a column of the same name passes "1" instead.
 */
using System.Data;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	internal class AddIsSentToServerColumnInOpenForBottlingTableMigration : BaseMigration
	{
		public AddIsSentToServerColumnInOpenForBottlingTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
			AddColumn(context, "OpenForBottling", "IsSentToServer", SqlDbType.Bit, "0");
		}
	}
}
