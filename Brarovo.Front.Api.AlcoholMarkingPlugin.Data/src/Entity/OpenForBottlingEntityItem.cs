/*
 * Maps one row of the OpenForBottling table, which describes a product opened for serving. The row
 * holds a name, an optional excise stamp and EAN, an opening date, and several nullable volumes.
 * Two flags track separately whether the item is active in UTM and in the front, and a third
 * records whether the row has been sent to the server.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity
{
    using System;
    using System.Runtime.Serialization;
    using LinqToDB.Mapping;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

    [Serializable]
    [Table(Name = "OpenForBottling")]
    [KnownType(typeof(OpenForBottlingEntityItem))]
    public sealed class OpenForBottlingEntityItem : IOpenForBottlingEntityItem, IDbEntity
    {
        #region IOpenForBottlingEntityItem Members

        [Column(IsPrimaryKey = true, CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid Id { get; set; }
        
        [Column(CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid ProductId { get; set; }

        [Column(CanBeNull = false)]
        public string Name { get; set; }

        [Column(CanBeNull = true)]
        public string ExciseStamp { get; set; }

        [Column(CanBeNull = true)]
        public string Ean { get; set; }

        [Column(CanBeNull = true)]
        public DateTime? OpeningDate { get; set; }

        [Column(CanBeNull = true)]
        public decimal? Volume { get; set; }

        [Column(CanBeNull = true)]
        public decimal? CocktailsVolume { get; set; }

        [Column(CanBeNull = true)]
        public decimal? VolumeInClosedOrder { get; set; }

        /// <summary>
        /// This bool is stored as a 16-bit integer, 0 or 1, as is IsActiveInFront.
        /// </summary>
        [Column(CanBeNull = false, DataType = LinqToDB.DataType.Int16)]
        public bool IsActiveInUtm { get; set; }

        [Column(CanBeNull = false, DataType = LinqToDB.DataType.Int16)]
        public bool IsActiveInFront { get; set; }

        [Column(CanBeNull = true)]
        public DateTime? LastOperationDate { get; set; }

        /// <summary>
        /// Unlike the two flags above, this column has no Int16 data type set, so LinqToDB maps it
        /// with its default type for bool.
        /// </summary>
        [Column(CanBeNull = false)]
        public bool IsSentToServer { get; set; }

        #endregion
        
        /// <summary>
        /// This constructor leaves both activity flags false and Id as Guid.Empty.
        /// </summary>
        public OpenForBottlingEntityItem() { }

        public OpenForBottlingEntityItem(Guid productId,
            string name,
            string exciseStamp,
            string ean,
            DateTime? openingDate,
            decimal? volume)
        {
            Id = Guid.NewGuid();
            ProductId = productId;
            Name = name;
            ExciseStamp = exciseStamp;
            Ean = ean;
            OpeningDate = openingDate;
            Volume = volume;
            // A newly opened product starts active in both UTM and the front. IsSentToServer stays
            // false, and CocktailsVolume, VolumeInClosedOrder and LastOperationDate stay null.
            IsActiveInUtm = true;
            IsActiveInFront = true;
        }
    }
}
