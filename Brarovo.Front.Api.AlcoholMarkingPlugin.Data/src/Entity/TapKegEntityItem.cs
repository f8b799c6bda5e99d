/*
 * Maps one row of the Tap table: a named tap and, optionally, what is attached to it, namely a
 * product, a commodity mark, a time, an expiration and a volume.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity
{
    using System;
    using System.Runtime.Serialization;
    using LinqToDB.Mapping;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

    [Serializable]
    [Table(Name = "Tap")]
    [KnownType(typeof(TapKegEntityItem))]
    public sealed class TapKegEntityItem : ITapKegEntityItem, IDbEntity
    {
        #region ITapKegEntityItem Members

        [Column(IsPrimaryKey = true, CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid Id { get; set; }

        [Column(CanBeNull = false)]
        public string Name { get; set; }

        [Column(CanBeNull = true, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid? ProductId { get; set; }

        [Column(CanBeNull = true)]
        public string CommodityMark { get; set; }

        [Column(CanBeNull = true)]
        public DateTime? DateTime { get; set; }

        [Column(CanBeNull = true)]
        public int? Expiration { get; set; }

        [Column(CanBeNull = true)]
        public decimal? Volume { get; set; }

        #endregion

        /// <summary>
        /// This constructor leaves Id as Guid.Empty and Name null.
        /// </summary>
        public TapKegEntityItem()
        {
        }

        public TapKegEntityItem(string name)
        {
            // Only the name is required here; every other column starts null, so a new tap has
            // nothing attached.
            Id = Guid.NewGuid();
            Name = name;
        }
    }
}
