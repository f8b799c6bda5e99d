using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto
{
	/// <summary>
	/// Сильнодействующий алкоголь, привязанный к объекту меню.
	/// </summary>
	public sealed class StrongAlcoholProduct
	{
		public Guid ProductId { get; }
		public Guid MenuItemId { get; }
		public string ExciseStamp { get; }
		public string Ean { get; }
		/// <summary>
		/// Volume and Sum are nullable and settable after construction, unlike the identifiers,
		/// which stay fixed once set.
		/// </summary>
		public int? Volume { get; set; }
		public decimal? Sum { get; set; }

		/// <summary>
		/// Goods sold by weight are not taken as strong alcohol portions, so this is false.
		/// </summary>
		public bool IsWeightProduct => false;

		/// <summary>
		/// No argument is validated; empty Guids and null stamps are accepted.
		/// </summary>
		public StrongAlcoholProduct(Guid productId, Guid menuItemId, string exciseStamp, string ean, int? volume, decimal? sum)
		{
			ProductId = productId;
			MenuItemId = menuItemId;
			ExciseStamp = exciseStamp;
			Ean = ean;
			Volume = volume;
			Sum = sum;
		}
	}
}
