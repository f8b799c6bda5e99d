/*
 * Adds an Int column named EgaisSendState to ChestnyZnakDocumentInfo through AddColumn. It passes
 * the string "3" as the extra fourth argument, which the Expiration Int addition does not pass.
 */
using System.Data;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	public class AddEgaisSendStateInChestnyZnakDocumentInfoTableMigration : BaseMigration
	{
		public AddEgaisSendStateInChestnyZnakDocumentInfoTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
			AddColumn(context, "ChestnyZnakDocumentInfo", "EgaisSendState", SqlDbType.Int, "3");
		}
	}
}
