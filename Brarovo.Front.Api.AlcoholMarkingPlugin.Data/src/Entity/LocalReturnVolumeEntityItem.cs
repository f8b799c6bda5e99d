/*
 * Maps one row of the LocalReturnVolume table, which pairs a product id with a cocktails volume.
 * The key is a separately generated Id rather than the product, so the table allows several rows
 * for the same product.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity
{
    using System;
    using System.Runtime.Serialization;
    using LinqToDB.Mapping;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

    [Serializable]
    [Table(Name = "LocalReturnVolume")]
    [KnownType(typeof(LocalReturnVolumeEntityItem))]
    public sealed class LocalReturnVolumeEntityItem : ILocalReturnVolumeEntityItem, IDbEntity
    {
        #region ILocalReturnVolumeEntityItem Members

        [Column(IsPrimaryKey = true, CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid Id { get; set; }

        /// <summary>
        /// This is an int, unlike the decimal volumes in other entities, so fractional amounts
        /// cannot be stored here.
        /// </summary>
        [Column(CanBeNull = false)]
        public int CocktailsVolume { get; set; }

        [Column(CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid ProductId { get; set; }

        #endregion

        public LocalReturnVolumeEntityItem()
        {
            // Even the parameterless constructor assigns a fresh Guid.
            this.Id = Guid.NewGuid();
        }

        public LocalReturnVolumeEntityItem(
            Guid productId,
            int cocktailsVolume)
        {
            this.Id = Guid.NewGuid();
            this.CocktailsVolume = cocktailsVolume;
            this.ProductId = productId;
        }
    }
}
