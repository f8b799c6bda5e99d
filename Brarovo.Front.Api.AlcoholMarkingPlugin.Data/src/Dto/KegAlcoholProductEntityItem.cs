/*
 * Maps the KegAlcoholProduct table, whose only column is the product id used as primary key, so a
 * row marks that product and one product fits in one row.
 */
using System;
using System.Data.Linq.Mapping;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto
{
	[Serializable]
	[Table(Name = "KegAlcoholProduct")]
	internal sealed class KegAlcoholProductEntityItem : IKegAlcoholProductEntityItem
	{
		[Column(IsPrimaryKey = true, CanBeNull = false)]
		public Guid ProductId { get; set; }

		public KegAlcoholProductEntityItem() { }

		public KegAlcoholProductEntityItem(Guid productId)
		{
			ProductId = productId;
		}
	}
}
