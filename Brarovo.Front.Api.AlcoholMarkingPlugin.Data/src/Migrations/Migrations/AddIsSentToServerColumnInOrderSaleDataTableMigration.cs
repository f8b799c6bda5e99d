/*
 * Adds a Bit column named IsSentToServer to OrderSaleData through AddColumn, passing "1" as the
 * extra argument. The OpenForBottling counterpart passes "0".
 */
using System.Data;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	public class AddIsSentToServerColumnInOrderSaleDataTableMigration : BaseMigration
	{
		public AddIsSentToServerColumnInOrderSaleDataTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
			AddColumn(context, "OrderSaleData", "IsSentToServer", SqlDbType.Bit, "1");
		}
	}
}
