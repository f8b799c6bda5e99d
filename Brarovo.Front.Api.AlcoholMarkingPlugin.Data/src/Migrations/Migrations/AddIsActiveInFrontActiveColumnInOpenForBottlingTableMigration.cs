/*
 * Adds a Bit column named IsActiveInFront to OpenForBottling through the inherited AddColumn
 * helper, passing the string "1" as the extra fourth argument after the SQL type.
 */
using System.Data;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	public class AddIsActiveInFrontActiveColumnInOpenForBottlingTableMigration : BaseMigration
	{
		public AddIsActiveInFrontActiveColumnInOpenForBottlingTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
			AddColumn(context, "OpenForBottling", "IsActiveInFront", SqlDbType.Bit, "1");
		}
	}
}
