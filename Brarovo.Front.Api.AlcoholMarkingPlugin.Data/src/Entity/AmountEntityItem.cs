/*
 * Maps one row of the Amount table: a Guid key stored as 36-character text and a required decimal
 * quantity. The parameterless constructor leaves Id as Guid.Empty, while the value constructor
 * assigns a new key.
 */
using System;
using System.Runtime.Serialization;
using LinqToDB.Mapping;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity
{
    /// <summary>
    /// Количество для кода маркировки.
    /// </summary>
    [Serializable]
    [KnownType(typeof(AmountEntityItem))]
    [Table(Name = "Amount")]
    public sealed class AmountEntityItem : IAmountEntityItem, IDbEntity
    {
        /// <summary>
        /// The NOCASE collation makes comparisons of the stored Guid text ignore letter case.
        /// </summary>
        [Column(IsPrimaryKey = true, CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid Id { get; set; }

        [Column(CanBeNull = false)]
        public decimal Value { get; set; }

        public AmountEntityItem() { }

        public AmountEntityItem(decimal value)
        {
            // Each instance built with a value gets a fresh random key.
            Id = Guid.NewGuid();
            Value = value;
        }
    }
}
