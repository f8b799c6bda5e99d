/*
 * Maps the Tap table: each row is a named tap that may have a product, commodity mark, timestamp,
 * expiration and volume attached, all nullable.
 */
using System;
using System.Data.Linq.Mapping;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto
{
	[Serializable]
	[Table(Name = "Tap")]
	public sealed class TapKegEntityItem : ITapKegEntityItem
	{
		[Column(IsPrimaryKey = true, CanBeNull = false)]
		public Guid Id { get; set; }
		[Column(CanBeNull = false)]
		public string Name { get; set; }
		[Column(CanBeNull = true)]
		public Guid? ProductId { get; set; }
		[Column(CanBeNull = true)]
		public string CommodityMark { get; set; }
		[Column(CanBeNull = true)]
		public DateTime? DateTime { get; set; }
		[Column(CanBeNull = true)]
		public int? Expiration { get; set; }
		[Column(CanBeNull = true)]
		public decimal? Volume { get; set; }

		public TapKegEntityItem() { }

		/// <summary>
		/// A new tap gets only a fresh key and a name; the nullable fields stay null until filled.
		/// </summary>
		public TapKegEntityItem(string name)
		{
			Id = Guid.NewGuid();
			Name = name;
		}
	}
}
