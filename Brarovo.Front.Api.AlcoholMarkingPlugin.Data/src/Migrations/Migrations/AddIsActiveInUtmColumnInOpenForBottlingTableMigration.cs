/*
 * Adds a Bit column named IsActiveInUtm to OpenForBottling, with the extra argument "1".
 * DublicateMigration12 makes this exact AddColumn call later in the list, so each runner pass
 * requests the column twice.
 */
using System.Data;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	public class AddIsActiveInUtmColumnInOpenForBottlingTableMigration : BaseMigration
	{
		public AddIsActiveInUtmColumnInOpenForBottlingTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
			AddColumn(context, "OpenForBottling", "IsActiveInUtm", SqlDbType.Bit, "1");
		}
	}
}
