/*
 * Adds a DateTime column named LastOperationDate to OpenForBottling through the inherited
 * AddColumn helper, passing only the table, the column and the SqlDbType, with no extra value
 * argument.
 */
using System;
using System.Data;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	public class CreateLastOperationDateColumnInOpenForBottlingTableMigration : BaseMigration
	{
		public CreateLastOperationDateColumnInOpenForBottlingTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
			AddColumn(context, "OpenForBottling", "LastOperationDate", SqlDbType.DateTime);
		}
	}
}
