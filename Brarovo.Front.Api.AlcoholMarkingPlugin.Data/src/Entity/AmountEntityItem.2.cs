/*
 * Maps one row of the Amount table to a GUID key and a non-null decimal value. An instance is
 * created either empty, for mapping, or from a value with a fresh random key.
 */
using LinqToDB.Mapping;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity
{
    /// <summary>
    /// Суммы
    /// </summary>
    [Serializable]
    [KnownType(typeof(AmountEntityItem))]
    [Table(Name = "Amount")]
    public sealed class AmountEntityItem : IAmountEntityItem, IDbEntity
    {
        /// <summary>
        /// The GUID is stored as 36-character text and compared case-insensitively.
        /// </summary>
        [Column(CanBeNull = false, IsPrimaryKey = true, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid Id { get; set; }

        [Column(CanBeNull = false)]
        public decimal Value { get; set; }

        /// <summary>
        /// Leaves Id as Guid.Empty and Value as zero.
        /// </summary>
        public AmountEntityItem()
        {
        }

        /// <summary>
        /// Конструктор по значению суммы
        /// </summary>
        /// <param name="value">Значение</param>
        public AmountEntityItem(decimal value)
        {
            Id = Guid.NewGuid();
            Value = value;
        }
    }
}
