/*
 * Adds a UniqueIdentifier column named CashRegisterId to OrderSaleData through the inherited
 * AddColumn helper. The runner runs it after the migration that creates OrderSaleData.
 */
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	public class AddCashRegisterIdColumnInOrderSaleDataTableMigration : BaseMigration
	{
		public AddCashRegisterIdColumnInOrderSaleDataTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
			AddColumn(context, "OrderSaleData", "CashRegisterId", System.Data.SqlDbType.UniqueIdentifier);
		}
	}
}
