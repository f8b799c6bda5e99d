/*
 * Creates the CommonMarkSale table, which records a sale per row with GTIN, product, amount, time,
 * order, cheque and session numbers and product group. It does nothing beyond logging when the
 * table already exists.
 */
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	public class CreateCommonMarkSaleTableMigration : BaseMigration
	{
		public CreateCommonMarkSaleTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
            var table = "CommonMarkSale";
            // The early return lets the runner re-execute this migration on every pass without
            // issuing the CREATE again.
            if (TableExists(context, table))
            {
                Log.Info($"Table: {table} already exists, exiting execution!");
                return;
            }

			const string idColumn = "Id";

			// Amount is DECIMAL(29, 4), so it keeps four fractional digits. DocumentId is the only
			// nullable column, and every other column is NOT NULL.
			context.Execute($"CREATE TABLE IF NOT EXISTS {table} ({idColumn} UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, Gtin NVARCHAR(4000) NOT NULL, " +
				$"ProductId UNIQUEIDENTIFIER NOT NULL, Amount DECIMAL(29, 4) NOT NULL, SaleDateTime DATETIME NOT NULL, OrderId UNIQUEIDENTIFIER NOT NULL, " +
				$"ChequeNumber NVARCHAR(4000) NOT NULL, CafeSessionNumber NVARCHAR(4000) NOT NULL, ProductGroup NVARCHAR(4000) NOT NULL, " +
				$"DocumentId UNIQUEIDENTIFIER NULL)");
			
			Log.Info("Success");
		}
	}
}
