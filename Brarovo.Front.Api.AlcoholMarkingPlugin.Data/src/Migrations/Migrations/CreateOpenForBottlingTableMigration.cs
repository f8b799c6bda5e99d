/*
 * Holds two migrations for OpenForBottling. The first creates the table of opened bottles, keyed
 * by Id, with product, excise stamp, EAN, opening date and several DECIMAL(29,4) volumes, and
 * skips the work if the table exists. The second relaxes Ean from NOT NULL to nullable, and the
 * runner runs it right after the creation.
 */
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	public class CreateOpenForBottlingTableMigration : BaseMigration
	{
		public CreateOpenForBottlingTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
            var table = "OpenForBottling";
            // The early exit keeps repeated runner passes from reissuing the CREATE; later column
            // migrations still run on their own.
            if (TableExists(context, table))
            {
                Log.Info($"Table: {table} already exists, exiting execution!");
                return;
            }

            // Ean is NOT NULL here, and the following class turns it into a nullable column, so a
            // maintainer reading only this statement sees the older constraint.
            context.Execute($"CREATE TABLE IF NOT EXISTS {table} (Id UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, ProductId UNIQUEIDENTIFIER NOT NULL, " +
							$"Name NVARCHAR(4000), ExciseStamp NVARCHAR(4000) NOT NULL, Ean NVARCHAR(4000) NOT NULL, OpeningDate DATETIME, " +
							$"Volume DECIMAL(29,4), CocktailsVolume DECIMAL(29,4), VolumeInClosedOrder DECIMAL(29,4))");

			Log.Info("Success");
		}
	}

	/// <summary>
	/// Passes the full type text "NVARCHAR(4000) NULL" to AlterColumn, so the size stays as created
	/// and only nullability changes.
	/// </summary>
	public class SetEanColumnCanBeNullInOpenForBottlingTableMigration : BaseMigration
	{
		public SetEanColumnCanBeNullInOpenForBottlingTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
			AlterColumn(context, "OpenForBottling", "Ean", "NVARCHAR(4000) NULL");
		}
	}
}
