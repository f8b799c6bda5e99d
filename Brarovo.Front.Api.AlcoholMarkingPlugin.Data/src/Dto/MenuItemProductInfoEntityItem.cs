/*
 * Maps the MenuItemProductInfo table, linking a raw product (id, optional article, name) to a menu
 * item and optional size, with a volume, optional comment, alcohol product type, usage flag and
 * optional expiration.
 */
using System;
using System.Data.Linq.Mapping;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto
{
	[Serializable]
	[Table(Name = "MenuItemProductInfo")]
	public sealed class MenuItemProductInfoEntityItem : IMenuItemProductInfoEntityItem
	{
		[Column(IsPrimaryKey = true, CanBeNull = false)]
		public Guid Id { get; set; }
		[Column(CanBeNull = false)]
		public Guid RawProductId { get; set; }
		[Column(CanBeNull = true)]
		public string RawProductArt { get; set; }
		[Column(CanBeNull = false)]
		public string RawProductName { get; set; }
		[Column(CanBeNull = false)]
		public Guid MenuItemId { get; set; }
		[Column(CanBeNull = true)]
		public Guid? SizeId { get; set; }
		[Column(CanBeNull = false)]
		public decimal Volume { get; set; }
		[Column(CanBeNull = true)]
		public string Comment { get; set; }
		[Column(CanBeNull = false)]
		public AlcoholProductType AlcoholProductType { get; set; }
		/// <summary>
		/// Non-null flag; the full constructor sets it to true unless the caller passes false.
		/// </summary>
		[Column(CanBeNull = false)]
		public bool IsUse { get; set; }
		[Column(CanBeNull = true)]
		public int? Expiration { get; set; }

		public MenuItemProductInfoEntityItem() { }

		/// <summary>
		/// A new Guid key is made on every call, so building two objects for the same raw product
		/// and menu item yields two distinct rows; the key alone does not stop such duplicates.
		/// </summary>
		public MenuItemProductInfoEntityItem(Guid rawProductId, string rawProductArt, string rawProductName, Guid menuItemId, Guid? sizeId, decimal volume, string comment, AlcoholProductType alcoholProductType, int? expiration, bool isUse = true)
		{
			Id = Guid.NewGuid();
			RawProductId = rawProductId;
			RawProductArt = rawProductArt;
			RawProductName = rawProductName;
			MenuItemId = menuItemId;
			SizeId = sizeId;
			Volume = volume;
			Comment = comment;
			IsUse = isUse;
			AlcoholProductType = alcoholProductType;
			Expiration = expiration;
		}
	}
}
