/*
 * Creates the LocalReturnVolume table, which has a UniqueIdentifier Id key, a required ProductId
 * and an INT CocktailsVolume. It ends after logging when the table already exists.
 */
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	public class CreateLocalReturnVolumeDataTableMigration : BaseMigration
	{
		public CreateLocalReturnVolumeDataTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
			var table = "LocalReturnVolume";
			// The runner runs every migration on each pass, so this return is the normal path on
			// an already migrated database.
			if (TableExists(context, table))
			{
				Log.Info($"Table: {table} already exists, exiting execution!");
				return;
			}

			const string idColumn = "Id";

			context.Execute($"CREATE TABLE IF NOT EXISTS {table} ({idColumn} UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, ProductId UNIQUEIDENTIFIER NOT NULL, CocktailsVolume INT NOT NULL)");

			Log.Info("Success");
		}
	}
}
