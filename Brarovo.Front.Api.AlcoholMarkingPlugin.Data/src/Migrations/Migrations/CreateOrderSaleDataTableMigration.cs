/*
 * Creates the OrderSaleData table, which links a product, menu item, order and excise stamp to a
 * cheque date and the INT closed and cocktail volumes. It returns after logging if the table
 * already exists.
 */
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	public class CreateOrderSaleDataTableMigration : BaseMigration
	{
		public CreateOrderSaleDataTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
            var table = "OrderSaleData";
            // Every runner pass re-executes this migration, so an existing table is the normal
            // case and ends here.
            if (TableExists(context, table))
            {
                Log.Info($"Table: {table} already exists, exiting execution!");
                return;
            }

			const string idColumn = "Id";

			// ChequeDate is the only nullable column. Later migrations add IsSentToServer and
			// CashRegisterId to this table.
			context.Execute($"CREATE TABLE IF NOT EXISTS {table} ({idColumn} UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, ProductId UNIQUEIDENTIFIER NOT NULL, " +
				$"MenuItemId UNIQUEIDENTIFIER NOT NULL, OrderId UNIQUEIDENTIFIER NOT NULL, ExciseStamp NVARCHAR(4000) NOT NULL, ChequeDate DATETIME, " +
				$"ClosedVolume INT NOT NULL, CocktailsVolume INT NOT NULL)");

			Log.Info("Success");
		}
	}
}
