using System.Data;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
	/// <summary>
	/// Repeats the IsActiveInUtm addition of the twelfth step with the same type and default.
	/// Removing it would shift the version count by one.
	/// </summary>
	public class DublicateMigration12 : BaseMigration
	{
		public DublicateMigration12(ILogAlcoholMarkingPlugin log) : base(log)
		{ }

		/// <summary>
		/// Дубликат добавления колонки IsActiveInUtm, вызвано из-за того
		/// что изначально добавление было в последней миграции
		/// </summary>
		public override void Execute(StorageDataContext context)
		{
			AddColumn(context, "OpenForBottling", "IsActiveInUtm", SqlDbType.Bit, "1");
		}
	}
}
