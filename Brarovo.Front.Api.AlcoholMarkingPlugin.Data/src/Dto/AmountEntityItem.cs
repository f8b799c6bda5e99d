/*
 * Maps one row of the Amount table through LINQ to SQL attributes, holding a Guid primary key and
 * a non-null decimal value.
 */
using System;
using System.Data.Linq.Mapping;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto
{
	[Serializable]
	[Table(Name = "Amount")]
	internal sealed class AmountEntityItem : IAmountEntityItem
	{
		[Column(IsPrimaryKey = true, CanBeNull = false)]
		public Guid Id { get; set; }
		[Column(CanBeNull = false)]
		public decimal Value { get; set; }

		public AmountEntityItem() { }

		/// <summary>
		/// Gives each new amount a fresh Guid key.
		/// </summary>
		public AmountEntityItem(decimal value)
		{
			Id = Guid.NewGuid();
			Value = value;
		}
	}
}
