/*
 * Creates the PackedBeerMarkSale table, which records a product, sale time, order, cafe session
 * number and an INT EgaisSendState per row. It ends early with a log line when the table is
 * already present.
 */
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	public class CreatePackedBeerMarkSaleTableMigration : BaseMigration
	{
		public CreatePackedBeerMarkSaleTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
			var table = "PackedBeerMarkSale";
			// The runner executes every migration on each pass, so this check prevents a second
			// CREATE on migrated databases.
			if (TableExists(context, table))
			{
				Log.Info($"Table: {table} already exists, exiting execution!");
				return;
			}

			const string idColumn = "Id";

			context.Execute($"CREATE TABLE IF NOT EXISTS {table} ({idColumn} UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, ProductId UNIQUEIDENTIFIER NOT NULL, " +
							$"SaleDateTime DATETIME NOT NULL, OrderId UNIQUEIDENTIFIER NOT NULL, CafeSessionNumber NVARCHAR(4000) NOT NULL, EgaisSendState INT NOT NULL)");

			Log.Info("Success");
		}
	}
}
