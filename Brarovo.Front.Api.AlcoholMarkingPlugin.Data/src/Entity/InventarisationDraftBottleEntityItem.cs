/*
 * Maps one saved draft bottle row of the InventarisationDraftBottle table to a serializable
 * object. The row is keyed by the bottle's own Guid and is tied to its product only through a
 * matching ProductId value.
 */
using System;
using System.Runtime.Serialization;
using LinqToDB.Mapping;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity
{
    /// <summary>
    /// Одна бутылка задачи «Инвентаризация остатков по алкоголю», сохранённой в черновике.
    /// Id — id бутылки.
    /// </summary>
    [Serializable]
    [KnownType(typeof(InventarisationDraftBottleEntityItem))]
    [Table(Name = "InventarisationDraftBottle")]
    public sealed class InventarisationDraftBottleEntityItem : IInventarisationDraftBottleEntityItem, IDbEntity
    {
        /// <summary>
        /// Guids are mapped as 36-character text with case-insensitive collation, so matches on Id
        /// ignore the letter case of the stored string.
        /// </summary>
        [Column(IsPrimaryKey = true, CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid Id { get; set; }
        [Column(CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid ProductId { get; set; }
        [Column(CanBeNull = false)]
        public int BottleNumber { get; set; }
        /// <summary>
        /// Volume may be null, and both the column and the constructor accept a missing value.
        /// </summary>
        [Column(CanBeNull = true)]
        public int? Volume { get; set; }

        /// <summary>
        /// Creates an empty instance whose properties are filled in afterwards, for example by the
        /// mapper when it reads a row.
        /// </summary>
        public InventarisationDraftBottleEntityItem() { }

        public InventarisationDraftBottleEntityItem(Guid id, Guid productId, int bottleNumber, int? volume)
        {
            Id = id;
            ProductId = productId;
            BottleNumber = bottleNumber;
            Volume = volume;
        }
    }
}
