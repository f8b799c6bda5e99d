/*
 * Maps the OpenForBottling table: a keyed record of a product and its name, with optional excise
 * stamp, EAN, opening date and three nullable volume figures.
 */
using System;
using System.Data.Linq.Mapping;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto
{
	/// <summary>
	/// It has no constructor, so Id stays Guid.Empty unless the caller assigns it before storing.
	/// </summary>
	[Serializable]
	[Table(Name = "OpenForBottling")]
	public sealed class OpenForBottlingEntityItem : IOpenForBottlingEntityItem
	{
		[Column(IsPrimaryKey = true, CanBeNull = false)]
		public Guid Id { get; set; }
		[Column(CanBeNull = false)]
		public Guid ProductId { get; set; }
		[Column(CanBeNull = false)]
		public string Name { get; set; }
		[Column(CanBeNull = true)]
		public string ExciseStamp { get; set; }
		[Column(CanBeNull = true)]
		public string Ean { get; set; }
		[Column(CanBeNull = true)]
		public DateTime? OpeningDate { get; set; }
		[Column(CanBeNull = true)]
		public decimal? Volume { get; set; }
		[Column(CanBeNull = true)]
		public decimal? CocktailsVolume { get; set; }
		[Column(CanBeNull = true)]
		public decimal? VolumeInClosedOrder { get; set; }
	}
}
