/*
 * Adds a Decimal column named Volume to ChestnyZnakDocumentInfo through AddColumn. Only the
 * SqlDbType is given, so this call passes no precision or scale.
 */
using System;
using System.Data;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	public class AddVolumeInChestnyZnakDocumentInfoTableMigration : BaseMigration
	{
		public AddVolumeInChestnyZnakDocumentInfoTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		public override void Execute(StorageDataContext context)
		{
			AddColumn(context, "ChestnyZnakDocumentInfo", "Volume", SqlDbType.Decimal);
		}
	}
}
