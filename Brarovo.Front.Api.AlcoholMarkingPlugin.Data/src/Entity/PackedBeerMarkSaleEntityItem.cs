/*
 * Maps one row of the PackedBeerMarkSale table, which records that a product was sold in an order
 * at a given time and cafe session, together with its EGAIS send state. The parameterized
 * constructor assigns a new Id and starts the row at BeforeSend. The parameterless one leaves Id
 * as Guid.Empty and the state at the enum's default value.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity
{
    using System;
    using System.Runtime.Serialization;
    using LinqToDB.Mapping;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

    [Serializable]
    [Table(Name = "PackedBeerMarkSale")]
    [KnownType(typeof(PackedBeerMarkSaleEntityItem))]
    public class PackedBeerMarkSaleEntityItem : IPackedBeerMarkSaleEntityItem, IDbEntity
    {
        #region IPackedBeerMarkSaleEntityItem Members

        [Column(IsPrimaryKey = true, CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid Id { get; set; }

        [Column(CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid ProductId { get; set; }

        [Column(CanBeNull = false)]
        public DateTime SaleDateTime { get; set; }

        [Column(CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid OrderId { get; set; }

        /// <summary>
        /// The session number is kept as text, as in CommonMarkSaleEntityItem.
        /// </summary>
        [Column(CanBeNull = false)]
        public string CafeSessionNumber { get; set; }

        [Column(CanBeNull = false)]
        public EgaisSendState EgaisSendState { get; set; }
        #endregion

        public PackedBeerMarkSaleEntityItem()
        { }

        public PackedBeerMarkSaleEntityItem(
            Guid productId,
            DateTime saleDateTime,
            Guid orderId,
            string cafeSessionNumber)
        {
            Id = Guid.NewGuid();
            ProductId = productId;
            SaleDateTime = saleDateTime;
            OrderId = orderId;
            CafeSessionNumber = cafeSessionNumber;
            EgaisSendState = EgaisSendState.BeforeSend;
        }
    }
}
