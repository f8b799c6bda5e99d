/*
 * Maps one row of the MenuItemProductInfo table. The row links a menu item, and optionally one of
 * its sizes, to a raw product, and records a volume, an alcohol product type, a comment and an
 * optional expiration. Each row has its own Id, so one menu item may have several rows. The IsUse
 * flag marks whether a row is in use and defaults to true for new rows.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity
{
    using System;
    using System.Runtime.Serialization;
    using LinqToDB.Mapping;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

    [Serializable]
    [Table(Name = "MenuItemProductInfo")]
    [KnownType(typeof(MenuItemProductInfoEntityItem))]
    public sealed class MenuItemProductInfoEntityItem : IMenuItemProductInfoEntityItem, IDbEntity
    {
        #region IMenuItemProductInfoEntityItem Members

        [Column(IsPrimaryKey = true, CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid Id { get; set; }

        [Column(CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid RawProductId { get; set; }

        [Column(CanBeNull = true)]
        public string RawProductArt { get; set; }

        [Column(CanBeNull = false)]
        public string RawProductName { get; set; }

        [Column(CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid MenuItemId { get; set; }

        /// <summary>
        /// This is nullable, unlike MenuItemId, so a row does not have to name a size.
        /// </summary>
        [Column(CanBeNull = true, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid? SizeId { get; set; }

        [Column(CanBeNull = false)]
        public decimal Volume { get; set; }

        [Column(CanBeNull = true)]
        public string Comment { get; set; }

        [Column(CanBeNull = false)]
        public AlcoholProductType AlcoholProductType { get; set; }

        /// <summary>
        /// The bool is stored as a 16-bit integer column, so the database holds 0 or 1.
        /// </summary>
        [Column(CanBeNull = false, DataType = LinqToDB.DataType.Int16)]
        public bool IsUse { get; set; }

        /// <summary>
        /// This is a nullable int; null means no expiration value is stored.
        /// </summary>
        [Column(CanBeNull = true)]
        public int? Expiration { get; set; }

        #endregion

        public MenuItemProductInfoEntityItem()
        {
        }

        public MenuItemProductInfoEntityItem(Guid rawProductId,
            string rawProductArt,
            string rawProductName,
            Guid menuItemId,
            Guid? sizeId,
            decimal volume,
            string comment,
            AlcoholProductType alcoholProductType,
            int? expiration,
            bool isUse = true)
        {
            // A new Guid is generated here, while the parameterless constructor leaves Id as
            // Guid.Empty.
            Id = Guid.NewGuid();
            RawProductId = rawProductId;
            RawProductArt = rawProductArt;
            RawProductName = rawProductName;
            MenuItemId = menuItemId;
            SizeId = sizeId;
            Volume = volume;
            Comment = comment;
            // IsUse is true when the caller omits it, so new rows start in use unless false is
            // passed explicitly.
            IsUse = isUse;
            AlcoholProductType = alcoholProductType;
            Expiration = expiration;
        }
    }
}
