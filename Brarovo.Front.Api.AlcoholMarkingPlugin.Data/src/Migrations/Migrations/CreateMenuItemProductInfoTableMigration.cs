/*
 * Holds two migrations for MenuItemProductInfo. The first creates the table, linking a raw product
 * to a menu item and optional size with volume, type and usage flag, and returns early if the
 * table exists. The second adds an Int column named Expiration, and the runner places it directly
 * after the creation so the table is present first.
 */
using System.Data;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	public class CreateMenuItemProductInfoTableMigration : BaseMigration
	{
		public CreateMenuItemProductInfoTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
            var table = "MenuItemProductInfo";
            // Without this early return, every runner pass would reissue the CREATE statement;
            // with it, repeat runs only log.
            if (TableExists(context, table))
            {
                Log.Info($"Table: {table} already exists, exiting execution!");
                return;
            }

			const string idColumn = "Id";

			// Volume is DECIMAL(29,4). RawProductArt, SizeId and Comment are the only nullable
			// columns.
			context.Execute($"CREATE TABLE IF NOT EXISTS {table} ({idColumn} UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, " +
				$"RawProductId UNIQUEIDENTIFIER NOT NULL, RawProductArt NVARCHAR(4000), RawProductName NVARCHAR(4000) NOT NULL, MenuItemId UNIQUEIDENTIFIER NOT NULL, " +
				$"SizeId UNIQUEIDENTIFIER, Volume DECIMAL(29,4) NOT NULL, Comment NVARCHAR(4000), AlcoholProductType INT NOT NULL, IsUse BIT NOT NULL)");

            Log.Info("Success");
		}
	}

    /// <summary>
    /// Adds the Int column Expiration through AddColumn with no extra value argument. It relies on
    /// the table created by the class above being in place.
    /// </summary>
    public class AddExpirationColumnInMenuItemProductInfoTableMigration : BaseMigration
    {
        public AddExpirationColumnInMenuItemProductInfoTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
        { }

        public override void Execute(StorageDataContext context)
        {
            AddColumn(context, "MenuItemProductInfo", "Expiration", SqlDbType.Int);
        }
    }
}
