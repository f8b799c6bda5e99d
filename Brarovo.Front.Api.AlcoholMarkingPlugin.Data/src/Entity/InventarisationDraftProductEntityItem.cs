/*
 * Maps one saved draft product row of the InventarisationDraftProduct table. ProductId is the
 * primary key, so the table holds at most one row per product.
 */
using System;
using System.Runtime.Serialization;
using LinqToDB.Mapping;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity
{
    /// <summary>
    /// Товар задачи «Инвентаризация остатков по алкоголю», сохранённый в черновике.
    /// </summary>
    [Serializable]
    [KnownType(typeof(InventarisationDraftProductEntityItem))]
    [Table(Name = "InventarisationDraftProduct")]
    public sealed class InventarisationDraftProductEntityItem : IInventarisationDraftProductEntityItem, IDbEntity
    {
        [Column(IsPrimaryKey = true, CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid ProductId { get; set; }
        [Column(CanBeNull = false)]
        public string ProductName { get; set; }
        /// <summary>
        /// BottleCount is stored as its own value, and nothing in this class ties it to the number
        /// of bottle rows with this ProductId.
        /// </summary>
        [Column(CanBeNull = false)]
        public int BottleCount { get; set; }

        public InventarisationDraftProductEntityItem() { }

        /// <summary>
        /// Sets all three columns; the parameterless constructor leaves ProductName null and
        /// BottleCount zero until they are assigned.
        /// </summary>
        public InventarisationDraftProductEntityItem(Guid productId, string productName, int bottleCount)
        {
            ProductId = productId;
            ProductName = productName;
            BottleCount = bottleCount;
        }
    }
}
