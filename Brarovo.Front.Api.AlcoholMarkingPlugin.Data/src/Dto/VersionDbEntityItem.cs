/*
 * Maps the VersionDb table, which stores a migration number under a string key, along with the
 * time it was recorded.
 */
using System;
using System.Data.Linq.Mapping;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto
{
	[Serializable]
	[Table(Name = "VersionDb")]
	public sealed class VersionDbEntityItem : IVersionDbEntityItem
	{
		public const string VersionDbRowId = "LastRunnedDbMigration";

		[Column(IsPrimaryKey = true, CanBeNull = false)]
		public string Key { get; set; }
		[Column(CanBeNull = false)]
		public int Number { get; set; }
		[Column(CanBeNull = false)]
		public DateTime DateTime { get; set; }

		public VersionDbEntityItem() { }

		/// <summary>
		/// Always uses the fixed VersionDbRowId key, so every instance built this way targets the
		/// same primary key row; the time is the local DateTime.Now.
		/// </summary>
		public VersionDbEntityItem(int number)
		{
			Key = VersionDbRowId;
			Number = number;
			DateTime = System.DateTime.Now;
		}
	}
}
