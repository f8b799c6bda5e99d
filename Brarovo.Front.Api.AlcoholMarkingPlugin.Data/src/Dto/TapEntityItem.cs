/*
 * Maps one row of the Tap table through LINQ to SQL attributes. Only Id and Name are non-nullable;
 * the product link, commodity mark, timestamp, expiration and volume are nullable columns.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto
{
    using System;
    using System.Data.Linq.Mapping;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

    [Table(Name = "Tap")]
    [Serializable]
    public class TapEntityItem : ITapEntityItem
    {
        [Column(IsPrimaryKey = true, CanBeNull = false)]
        public Guid Id { get; set; }

        [Column(CanBeNull = false)]
        public string Name { get; set; }

        [Column(CanBeNull = true)]
        public Guid? ProductId { get; set; }

        [Column(CanBeNull = true)]
        public string CommodityMark { get; set; }

        [Column(CanBeNull = true)]
        public DateTime? DateTime { get; set; }

        [Column(CanBeNull = true)]
        public int? Expiration { get; set; }

        [Column(CanBeNull = true)]
        public decimal? Volume { get; set; }

        /// <summary>
        /// LINQ to SQL needs this parameterless constructor to build rows it reads; Id stays
        /// Guid.Empty here.
        /// </summary>
        public TapEntityItem() { }

        public TapEntityItem(string name)
        {
            // Each new tap gets a fresh key, so inserted rows don't clash on the primary key.
            Id = Guid.NewGuid();
            Name = name;
        }
    }
}
