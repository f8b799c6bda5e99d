/*
 * Maps one row of the CommonMarkSale table, which records one sale of a product identified by GTIN
 * within an order. The cheque number, session number and product group are kept as text rather
 * than numbers or enums. The parameterized constructor assigns a new Id and leaves the document
 * link empty.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity
{
    using System;
    using System.Runtime.Serialization;
    using LinqToDB.Mapping;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

    [Serializable]
    [Table(Name = "CommonMarkSale")]
    [KnownType(typeof(CommonMarkSaleEntityItem))]
    public sealed class CommonMarkSaleEntityItem : ICommonMarkSaleEntityItem, IDbEntity
    {
        #region ICommonMarkSaleEntityItem Members

        [Column(IsPrimaryKey = true, CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid Id { get; set; }

        [Column( CanBeNull = false)]
        public string Gtin { get; set; }

        [Column(CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid ProductId { get; set; }

        /// <summary>
        /// Amount is a decimal, so fractional quantities can be stored.
        /// </summary>
        [Column(CanBeNull = false)]
        public decimal Amount { get; set; }

        [Column(CanBeNull = false)]
        public DateTime SaleDateTime { get; set; }

        [Column(CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid OrderId { get; set; }

        /// <summary>
        /// This is text here, while ChequeTaskData carries the cheque number as an int, so moving a
        /// value between the two needs a conversion.
        /// </summary>
        [Column(CanBeNull = false)]
        public string ChequeNumber { get; set; }

        [Column(CanBeNull = false)]
        public string CafeSessionNumber { get; set; }

        [Column( CanBeNull = false)]
        public string ProductGroup { get; set; }

        /// <summary>
        /// This is the only nullable column in the table; the constructor leaves it null.
        /// </summary>
        [Column(CanBeNull = true, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid? DocumentId { get; set; }

        #endregion

        /// <summary>
        /// This constructor leaves Id as Guid.Empty and all strings null until their properties are
        /// set.
        /// </summary>
        public CommonMarkSaleEntityItem()
        { }

        public CommonMarkSaleEntityItem(
            string gtin,
            Guid productId,
            decimal amount,
            DateTime saleDateTime,
            Guid orderId,
            string chequeNumber,
            string cafeSessionNumber,
            string productGroup)
        {
            Id = Guid.NewGuid();
            Gtin = gtin;
            ProductId = productId;
            Amount = amount;
            SaleDateTime = saleDateTime;
            OrderId = orderId;
            ChequeNumber = chequeNumber;
            CafeSessionNumber = cafeSessionNumber;
            ProductGroup = productGroup;
        }
    }
}
