/*
 * Maps the KegAlcoholProduct table. Its only column is a product id, so whether a row for a
 * product exists is the whole record.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity
{
    using System;
    using System.Runtime.Serialization;
    using LinqToDB.Mapping;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

    [Serializable]
    [Table(Name = "KegAlcoholProduct")]
    [KnownType(typeof(KegAlcoholProductEntityItem))]
    public sealed class KegAlcoholProductEntityItem : IKegAlcoholProductEntityItem, IDbEntity
    {
        #region IKegAlcoholProductEntityItem Members

        /// <summary>
        /// The product id is itself the primary key, so each product can appear at most once, and
        /// inserting the same id twice fails on the key.
        /// </summary>
        [Column(IsPrimaryKey = true, CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid ProductId { get; set; }

        #endregion

        public KegAlcoholProductEntityItem()
        {
        }

        public KegAlcoholProductEntityItem(Guid productId)
        {
            ProductId = productId;
        }
    }
}
